// Stand-in for the Unity engine: Collider2D, the base of the 2D colliders (world shape = an axis-aligned box or a circle).
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        // Every collider ever created; destroyed ones are pruned as they are met.
        internal static readonly List<Collider2D> All = new List<Collider2D>();

        public bool isTrigger;
        public Vector2 offset;

        protected Collider2D()
        {
            All.Add(this);
        }

        // The world shape of this collider, from the transform's position, rotation and lossy scale.
        internal abstract WorldShape GetWorldShape();

        // World AABB of a local box (center, half size) of this collider, rotated by the transform.
        internal WorldShape WorldBox(Vector2 localCenter, Vector2 halfSize)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Quaternion rot = t.rotation;
            Vector3 pos = t.position;
            Vector3 c = rot * new Vector3(localCenter.x * s.x, localCenter.y * s.y, 0f);
            float hx = halfSize.x * Mathf.Abs(s.x);
            float hy = halfSize.y * Mathf.Abs(s.y);
            Vector3 ax = rot * Vector3.right;
            Vector3 ay = rot * Vector3.up;
            WorldShape w = new WorldShape();
            w.isCircle = false;
            w.center = new Vector2(pos.x + c.x, pos.y + c.y);
            w.extents = new Vector2(Mathf.Abs(ax.x) * hx + Mathf.Abs(ay.x) * hy, Mathf.Abs(ax.y) * hx + Mathf.Abs(ay.y) * hy);
            w.z = pos.z;
            return w;
        }

        public Bounds bounds
        {
            get
            {
                WorldShape w = GetWorldShape();
                Vector2 e = w.isCircle ? new Vector2(w.radius, w.radius) : w.extents;
                return new Bounds(new Vector3(w.center.x, w.center.y, w.z), new Vector3(e.x * 2f, e.y * 2f, 0f));
            }
        }

        // The Rigidbody2D this collider is attached to: on its own object or the nearest parent.
        internal Rigidbody2D AttachedBody
        {
            get
            {
                Transform t = transform;
                while (t != null)
                {
                    Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                    t = t.parent;
                }
                return null;
            }
        }

        // In the physics world: enabled, on an active object of the running scene (not a prefab), and not on a body that is not simulated.
        internal bool IsLive
        {
            get
            {
                if (this == null || !enabled) return false;
                GameObject go = gameObject;
                if (go == null || !go.Live) return false;
                Rigidbody2D rb = AttachedBody;
                return rb == null || rb.simulated;
            }
        }

        // Colliders currently in the physics world (prunes destroyed ones).
        internal static List<Collider2D> LiveColliders()
        {
            All.RemoveAll(c => c == null);
            List<Collider2D> live = new List<Collider2D>(All.Count);
            foreach (Collider2D c in All)
                if (c.IsLive) live.Add(c);
            return live;
        }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (results == null || !IsLive) return 0;
            WorldShape mine = GetWorldShape();
            int count = 0;
            foreach (Collider2D other in LiveColliders())
            {
                if (count >= results.Length) break;
                if (ReferenceEquals(other, this)) continue;
                if (!contactFilter.useTriggers && other.isTrigger) continue;
                if (contactFilter.useLayerMask && (contactFilter.layerMask.value & (1 << other.gameObject.layer)) == 0) continue;
                if (WorldShape.Overlap(mine, other.GetWorldShape())) results[count++] = other;
            }
            return count;
        }
    }

    // A collider's shape in world space: an axis-aligned box (center, extents) or a circle (center, radius).
    internal struct WorldShape
    {
        public bool isCircle;
        public Vector2 center;
        public Vector2 extents;
        public float radius;
        public float z;

        public static bool Overlap(WorldShape a, WorldShape b)
        {
            if (a.isCircle && b.isCircle)
            {
                float r = a.radius + b.radius;
                return (a.center - b.center).sqrMagnitude <= r * r;
            }
            if (!a.isCircle && !b.isCircle)
            {
                return Mathf.Abs(a.center.x - b.center.x) <= a.extents.x + b.extents.x
                    && Mathf.Abs(a.center.y - b.center.y) <= a.extents.y + b.extents.y;
            }
            WorldShape box = a.isCircle ? b : a;
            WorldShape circle = a.isCircle ? a : b;
            float cx = Mathf.Clamp(circle.center.x, box.center.x - box.extents.x, box.center.x + box.extents.x);
            float cy = Mathf.Clamp(circle.center.y, box.center.y - box.extents.y, box.center.y + box.extents.y);
            return (new Vector2(cx, cy) - circle.center).sqrMagnitude <= circle.radius * circle.radius;
        }

        public bool ContainsPoint(Vector2 p)
        {
            if (isCircle) return (p - center).sqrMagnitude <= radius * radius;
            return Mathf.Abs(p.x - center.x) <= extents.x && Mathf.Abs(p.y - center.y) <= extents.y;
        }

        // Distance along the unit direction `dir` from `origin` to the shape; 0 when the origin is inside. False when missed.
        public bool Raycast(Vector2 origin, Vector2 dir, out float distance)
        {
            distance = 0f;
            if (isCircle)
            {
                Vector2 m = origin - center;
                float c = Vector2.Dot(m, m) - radius * radius;
                if (c <= 0f) return true;
                float b = Vector2.Dot(m, dir);
                if (b > 0f) return false;
                float disc = b * b - c;
                if (disc < 0f) return false;
                distance = -b - Mathf.Sqrt(disc);
                return true;
            }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = origin[axis], d = dir[axis];
                float lo = center[axis] - extents[axis], hi = center[axis] + extents[axis];
                if (Mathf.Abs(d) < 1E-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            distance = tmin > 0f ? tmin : 0f;
            return true;
        }
    }
}
