// Stand-in for the Unity engine: RaycastHit2D, the result of a 2D ray cast (true when something was hit).
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        Collider2D m_Collider;
        Vector2 m_Point;
        float m_Distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Distance = distance;
        }

        public Collider2D collider { get { return m_Collider; } }
        // As Unity: the attached body's transform, else the collider's.
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody2D body = m_Collider.AttachedBody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }
}
