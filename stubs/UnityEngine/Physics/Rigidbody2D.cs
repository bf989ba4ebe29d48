// Stand-in for the Unity engine: Rigidbody2D, a body moved by Physics2D each step (gravity, velocity, spin).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> All = new List<Rigidbody2D>();

        public Vector2 velocity;
        public float angularVelocity;
        public float gravityScale = 1f;
        public bool simulated = true;
        public bool isKinematic;
        public float mass = 1f;

        float pendingTorque;

        public Rigidbody2D()
        {
            All.Add(this);
        }

        // Torque over the next step; the stand-in takes the rotational inertia equal to the mass.
        public void AddTorque(float torque)
        {
            pendingTorque += torque;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                velocity += Physics2D.gravity * gravityScale * dt;
                if (pendingTorque != 0f && mass > 0f)
                    angularVelocity += pendingTorque / mass * Mathf.Rad2Deg * dt;
            }
            pendingTorque = 0f;
            Transform t = transform;
            Vector3 p = t.position;
            if (velocity.x != 0f || velocity.y != 0f)
                t.position = new Vector3(p.x + velocity.x * dt, p.y + velocity.y * dt, p.z);
            if (angularVelocity != 0f)
                t.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * t.rotation;
        }
    }
}
