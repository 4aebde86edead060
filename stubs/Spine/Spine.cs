// Stand-in for the Spine runtime (Spine, Spine.Unity), written for this project. No skeleton is
// loaded or drawn: the animation state records what is set or queued on each track, the skeleton
// records its skin and attachments, and events are raised only through AnimationState.FireEvent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
    public class Animation {
        public string Name { get; }
        public Animation(string name) { Name = name; }
    }

    public class TrackEntry {
        internal TrackEntry(int trackIndex, Animation animation, bool loop, float delay) {
            TrackIndex = trackIndex; Animation = animation; Loop = loop; Delay = delay;
        }
        public int TrackIndex { get; }
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        /// <summary>The entry queued to play after this one, or null.</summary>
        public TrackEntry Next { get; internal set; }
    }

    public class EventData {
        public EventData(string name) { Name = name; }
        public string Name { get; }
    }

    public class Event {
        public Event(float time, EventData data) { Data = data; }
        public EventData Data { get; }
    }

    public class AnimationStateData {
        public AnimationStateData(SkeletonData skeletonData) { }
        public void SetMix(string fromName, string toName, float duration) { }
    }

    public class AnimationState {
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        internal object owner;

        public AnimationState(AnimationStateData data) { Data = data; }

        public event TrackEntryEventDelegate Event;
        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1f;

        public TrackEntry GetCurrent(int trackIndex) => trackIndex < tracks.Count ? tracks[trackIndex] : null;

        public bool Apply(Skeleton skeleton) => tracks.Exists(t => t != null);

        public void ClearTrack(int trackIndex) {
            if (trackIndex < tracks.Count) tracks[trackIndex] = null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
            var entry = new TrackEntry(trackIndex, Find(animationName), loop, 0f);
            while (tracks.Count <= trackIndex) tracks.Add(null);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Queues after the last entry of the track, or plays at once when the track is empty.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null) return SetAnimation(trackIndex, animationName, loop);
            while (last.Next != null) last = last.Next;
            var entry = new TrackEntry(trackIndex, Find(animationName), loop, delay);
            last.Next = entry;
            return entry;
        }

        static Animation Find(string animationName) {
            if (string.IsNullOrEmpty(animationName)) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return new Animation(animationName);
        }

        /// <summary>Not part of Spine: raises Event as an animation's keyed event would, with
        /// track 0's current entry.</summary>
        public void FireEvent(string eventName) {
            Event?.Invoke(GetCurrent(0), new Event(0f, new EventData(eventName)));
        }
    }

    public class Skin {
        public string name;
        public Skin(string name) { this.name = name; }
    }

    public class SkeletonData {
        /// <summary>Every skin name exists here.</summary>
        public Skin FindSkin(string skinName) => skinName == null ? null : new Skin(skinName);
    }

    public class Skeleton {
        public SkeletonData data;
        public Skin skin;
        internal object owner;
        /// <summary>Attachments set by SetAttachment, by slot name (null = slot emptied);
        /// cleared by SetSlotsToSetupPose.</summary>
        public readonly Dictionary<string, string> attachments = new Dictionary<string, string>();

        public Skeleton(SkeletonData data) { this.data = data; }

        public bool FlipX { get; set; }

        public void SetSkin(Skin newSkin) { skin = newSkin; }
        public void SetSkin(string skinName) {
            Skin found = data.FindSkin(skinName);
            if (found == null) throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
            SetSkin(found);
        }
        public void SetAttachment(string slotName, string attachmentName) { attachments[slotName] = attachmentName; }
        public void SetSlotsToSetupPose() { attachments.Clear(); }
    }
}

namespace Spine.Unity {
    public class SkeletonRenderer : MonoBehaviour {
        public string initialSkinName;
        Skeleton skel;

        /// <summary>Made on first use (and again in a copy made by Instantiate), with initialSkinName.</summary>
        public Skeleton skeleton {
            get {
                if (skel == null || skel.owner != (object)this) {
                    skel = new Skeleton(new SkeletonData()) { owner = this };
                    if (!string.IsNullOrEmpty(initialSkinName)) skel.SetSkin(initialSkinName);
                }
                return skel;
            }
        }
        public Skeleton Skeleton => skeleton;
    }

    public class SkeletonAnimation : SkeletonRenderer {
        Spine.AnimationState animState;
        public float timeScale = 1f;

        /// <summary>Made on first use (and again in a copy made by Instantiate).</summary>
        public Spine.AnimationState state {
            get {
                if (animState == null || animState.owner != (object)this)
                    animState = new Spine.AnimationState(new AnimationStateData(skeleton.data)) { owner = this };
                return animState;
            }
        }
        public Spine.AnimationState AnimationState => state;

        /// <summary>Track 0's current animation (null when the track is empty); setting it plays the
        /// animation looping on track 0.</summary>
        public string AnimationName {
            get => state.GetCurrent(0)?.Animation.Name;
            set {
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, true);
            }
        }
    }

    public class SkeletonAnimator : SkeletonRenderer { }

    public class BoneFollower : MonoBehaviour {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followZPosition = true;
        public bool followBoneRotation = true;
        public bool followLocalScale;
        public bool followSkeletonFlip = true;
    }

    public class SpineSlot : PropertyAttribute { }
    public class SpineAttachment : PropertyAttribute { }
    public class SpineSkin : PropertyAttribute { }
}
