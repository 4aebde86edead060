// Stand-in for Unity's video player (UnityEngine.Video), written for this project. Nothing is
// decoded: a playing video's time advances with the frames the host steps, in real (unscaled) time,
// until the clip's length.
using System;

namespace UnityEngine.Video {
    public class VideoClip : Object {
        public double length { get; set; }
    }

    public class VideoPlayer : Behaviour {
        bool playing, prepared;
        double startPos, startedAt;

        static double Now => Time.unscaledTime;
        double Length => clip != null ? clip.length : 0;

        public VideoClip clip { get; set; }
        public bool isPrepared => prepared;
        public bool isPlaying => playing && isActiveAndEnabled && time < Length;

        public double time {
            get => playing ? Math.Min(startPos + (Now - startedAt), Length) : startPos;
            set { startPos = value; startedAt = Now; }
        }

        public void Prepare() { prepared = true; }

        public void Play() {
            if (clip == null) return;
            prepared = true;
            if (playing && time < Length) return;
            if (playing) startPos = 0;
            startedAt = Now;
            playing = true;
        }
    }
}
