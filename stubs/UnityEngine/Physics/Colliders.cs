// Stand-in for the Unity engine: the concrete 2D colliders (box, circle, capsule, polygon), distinct classes as in Unity.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>
        /// A rotated box becomes the axis-aligned box around it in this stub, so it can report
        /// overlaps the box itself would not; Unity tests the rotated box.
        /// </summary>
        internal override WorldShape GetWorldShape()
        {
            return WorldBox(offset, size * 0.5f);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override WorldShape GetWorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector3 pos = t.position;
            Vector3 c = t.rotation * new Vector3(offset.x * s.x, offset.y * s.y, 0f);
            WorldShape w = new WorldShape();
            w.isCircle = true;
            w.center = new Vector2(pos.x + c.x, pos.y + c.y);
            w.radius = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            w.z = pos.z;
            return w;
        }
    }

    // Treated as its bounding box.
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);

        internal override WorldShape GetWorldShape()
        {
            return WorldBox(offset, size * 0.5f);
        }
    }

    // Treated as the bounding box of its points.
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[]
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        internal override WorldShape GetWorldShape()
        {
            if (points == null || points.Length == 0) return WorldBox(offset, Vector2.zero);
            Vector2 min = points[0], max = points[0];
            foreach (Vector2 p in points)
            {
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }
            return WorldBox(offset + (min + max) * 0.5f, (max - min) * 0.5f);
        }
    }
}
