// Stand-in for Unity's Transform and RectTransform, written for this project: a real parent/child
// hierarchy with local and world position, rotation and scale (scale is applied per axis, ignoring
// the skew that rotated non-uniform scales would give).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Keeps a tree of transforms whose world position, rotation and scale are worked out on each
    /// read by walking up the parents from the stored local values, and reparenting with
    /// worldPositionStays re-derives the local values from the world ones taken beforehand.
    /// </summary>
    public class Transform : Component, IEnumerable {
        Transform parentTf;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        internal void CopyFrom(Transform old) {
            localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
            parentTf = old.parentTf;
            if (parentTf != null) parentTf.children[parentTf.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTf = this;
            old.children.Clear();
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position {
            get => parentTf == null ? localPos : parentTf.TransformPoint(localPos);
            set => localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => parentTf == null ? localRot : parentTf.rotation * localRot;
            set => localRot = parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl);

        public Vector3 up { get => rotation * Vector3.up; }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Transform parent { get => parentTf; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentTf != null) t = t.parentTf; return t; } }
        public int childCount => children.Count;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == this) return;
            Vector3 pos = position, scl = lossyScale;
            Quaternion rot = rotation;
            string oldScene = root.gameObject.sceneName;
            if (parentTf != null) parentTf.children.Remove(this);
            parentTf = p;
            if (p != null) p.children.Add(this);
            else gameObject.sceneName = oldScene;
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(ps.x == 0 ? scl.x : scl.x / ps.x, ps.y == 0 ? scl.y : scl.y / ps.y, ps.z == 0 ? scl.z : scl.z / ps.z);
            }
            Engine.Sync(gameObject);
        }

        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTf == null ? Engine.RootIndex(gameObject) : parentTf.children.IndexOf(this);
        public void SetSiblingIndex(int index) {
            // A root transform keeps its place in this stub, unlike Unity, which also reorders
            // root objects within their scene.
            if (parentTf == null) return;
            parentTf.children.Remove(this);
            parentTf.children.Insert(Mathf.Clamp(index, 0, parentTf.children.Count), this);
        }

        public Transform Find(string n) {
            Transform cur = this;
            foreach (string part in n.Split('/')) {
                Transform next = null;
                foreach (Transform c in cur.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public enum Space { World, Self }

    public class RectTransform : Transform {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Only sizeDelta and pivot shape this rect; in Unity, anchors set apart also add their
        /// share of the parent's size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
