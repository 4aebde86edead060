// Stand-in for Unity's 2D colliders and queries, written for this project: rays and box casts
// against the enabled colliders of active objects whose layer is in the mask. Boxes honour their
// z rotation; circles are round; polygons count as their bounding box. No bodies are simulated:
// the game moves everything itself on these queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider2D : Behaviour {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        public Collider2D() { all.Add(this); }
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public Bounds bounds {
            get {
                WorldBox(out Vector2 c, out Vector2 half, out float angle);
                float cos = Mathf.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)), sin = Mathf.Abs(Mathf.Sin(angle * Mathf.Deg2Rad));
                Vector2 ext = new Vector2(half.x * cos + half.y * sin, half.x * sin + half.y * cos);
                return new Bounds(c, ext * 2);
            }
        }
        internal virtual void WorldBox(out Vector2 center, out Vector2 half, out float angle) {
            center = transform.TransformPoint(offset);
            half = Vector2.zero;
            angle = 0;
        }
        internal bool Queryable(int mask) =>
            !destroyed && enabled && gameObject.activeInHierarchy && (mask & (1 << gameObject.layer)) != 0;
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size { get; set; } = Vector2.one;
        internal override void WorldBox(out Vector2 center, out Vector2 half, out float angle) {
            Vector3 s = transform.lossyScale;
            center = transform.TransformPoint(offset);
            half = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2f;
            angle = transform.eulerAngles.z;
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
        internal override void WorldBox(out Vector2 center, out Vector2 half, out float angle) {
            center = transform.TransformPoint(offset);
            half = Vector2.one * WorldRadius;
            angle = 0;
        }
    }

    public class PolygonCollider2D : Collider2D {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override void WorldBox(out Vector2 center, out Vector2 half, out float angle) {
            Vector2[] world = points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
            Vector2 min = new Vector2(world.Min(p => p.x), world.Min(p => p.y));
            Vector2 max = new Vector2(world.Max(p => p.x), world.Max(p => p.y));
            center = (min + max) / 2f;
            half = (max - min) / 2f;
            angle = 0;
        }
    }

    public struct RaycastHit2D {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Vector2 centroid { get; set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesStartInColliders { get; set; } = true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, Vector2.zero, direction, distance, layerMask);

        /// <summary>
        /// The angle argument is ignored, so the swept box always stays axis-aligned. Unity rotates
        /// the cast box by angle.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, size / 2f, direction, distance, layerMask).FirstOrDefault();

        static IEnumerable<Collider2D> Colliders(int mask) {
            Collider2D.all.RemoveAll(c => c.destroyed);
            return Collider2D.all.ToArray().Where(c => c.Queryable(mask));
        }

        /// <summary>Sweeps a point (castHalf zero) or an axis-aligned box along the ray.</summary>
        static RaycastHit2D[] Cast(Vector2 origin, Vector2 castHalf, Vector2 direction, float distance, int mask) {
            Vector2 dir = direction.sqrMagnitude > 0 ? direction.normalized : Vector2.zero;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(mask)) {
                float d; Vector2 normal;
                bool hit = c is CircleCollider2D circle && castHalf == Vector2.zero
                    ? CircleHit(circle, origin, dir, distance, out d, out normal)
                    : BoxHit(c, origin, castHalf, dir, distance, out d, out normal);
                if (!hit) continue;
                // For a box cast, point is set to the swept box's centre at contact, the same as
                // centroid. Unity reports the contact point on the collider's surface there.
                hits.Add(new RaycastHit2D {
                    collider = c, distance = d, normal = normal, point = origin + dir * d, centroid = origin + dir * d,
                    fraction = float.IsInfinity(distance) || distance <= 0 ? 0 : d / distance
                });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool CircleHit(CircleCollider2D c, Vector2 origin, Vector2 dir, float max, out float dist, out Vector2 normal) {
            Vector2 center = c.transform.TransformPoint(c.offset);
            float r = c.WorldRadius;
            Vector2 m = origin - center;
            dist = 0; normal = -dir;
            if (m.sqrMagnitude <= r * r) return queriesStartInColliders;
            float b = Vector2.Dot(m, dir), cc = m.sqrMagnitude - r * r;
            float disc = b * b - cc;
            if (b > 0 || disc < 0) return false;
            dist = -b - Mathf.Sqrt(disc);
            if (dist > max) return false;
            normal = (origin + dir * dist - center).normalized;
            return true;
        }

        static bool BoxHit(Collider2D c, Vector2 origin, Vector2 castHalf, Vector2 dir, float max, out float dist, out Vector2 normal) {
            c.WorldBox(out Vector2 center, out Vector2 half, out float angle);
            // In a box cast, every collider, circles included, is widened by its axis-aligned
            // bounds. So circles and rotated boxes are hit as their bounding rectangles, whereas
            // Unity tests the real shapes.
            if (castHalf != Vector2.zero) {
                Bounds b = c.bounds;
                center = b.center;
                half = (Vector2)b.extents + castHalf;
                angle = 0;
            }
            Quaternion toLocal = Quaternion.Euler(0, 0, -angle);
            Vector2 o = toLocal * (origin - center);
            Vector2 d = toLocal * dir;
            dist = 0; normal = -dir;
            if (Mathf.Abs(o.x) <= half.x && Mathf.Abs(o.y) <= half.y) return queriesStartInColliders;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector2 n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++) {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y, ha = axis == 0 ? half.x : half.y;
                if (Mathf.Abs(da) < 1e-9f) {
                    if (Mathf.Abs(oa) > ha) return false;
                    continue;
                }
                float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
                float sign = -1;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1; }
                if (t1 > tMin) { tMin = t1; n = axis == 0 ? new Vector2(sign, 0) : new Vector2(0, sign); }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0 || tMin > max) return false;
            dist = tMin;
            normal = Quaternion.Euler(0, 0, angle) * n;
            return true;
        }
    }
}
