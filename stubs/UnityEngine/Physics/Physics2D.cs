// Stand-in for the Unity engine: Physics2D (gravity, ray casts, overlap queries) and the step that moves bodies and sends trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        // Every layer except "Ignore Raycast" (2), Unity's default query mask.
        const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // The layer collision matrix of the project's Physics 2D settings (every pair collides unless set): pairs it ignores send no trigger messages.
        static readonly bool[,] ignored_layers = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored_layers[layer1, layer2] = ignore;
            ignored_layers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignored_layers[layer1, layer2]; }

        // Pairs of colliders (by instance id) that overlapped at the last step, for OnTriggerEnter2D once.
        static readonly HashSet<long> touching = new HashSet<long>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f || distance < 0f) return new RaycastHit2D[0];
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Collider2D.LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                if (!c.GetWorldShape().Raycast(origin, dir, out d) || d > distance) continue;
                hits.Add(new RaycastHit2D(c, origin + dir * d, d));
            }
            // Stable sort by distance (List.Sort is not stable).
            RaycastHit2D[] result = hits.ToArray();
            int[] order = new int[result.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (a, b) => result[a].distance != result[b].distance ? result[a].distance.CompareTo(result[b].distance) : a.CompareTo(b));
            RaycastHit2D[] sorted = new RaycastHit2D[result.Length];
            for (int i = 0; i < order.Length; i++) sorted[i] = result[order[i]];
            return sorted;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            WorldShape circle = new WorldShape();
            circle.isCircle = true;
            circle.center = point;
            circle.radius = radius;
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in Collider2D.LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (WorldShape.Overlap(circle, c.GetWorldShape())) found.Add(c);
            }
            return found.ToArray();
        }

        // Called by the frame driver with the scaled frame time: runs fixed steps of Time.fixedDeltaTime.
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            float step = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
            // Unity runs whole steps of exactly Time.fixedDeltaTime and carries leftover time into
            // the next frame. This stub instead splits each frame's time into n equal sub-steps.
            // For example, dt 0.05 with step 0.02 gives 2.5 minus the small bias, so n is 3 steps
            // of about 0.0167 each.
            int n = Math.Max(1, (int)Math.Ceiling(dt / step - 1E-4f));
            float sub = dt / n;
            for (int i = 0; i < n; i++) Step(sub);
        }

        /// <summary>
        /// Each step only moves bodies and sends trigger enter messages. Unlike Unity, solid
        /// colliders never push each other apart, and no OnTriggerStay2D, OnTriggerExit2D or
        /// OnCollision messages are sent.
        /// </summary>
        static void Step(float dt)
        {
            Rigidbody2D.All.RemoveAll(b => b == null);
            foreach (Rigidbody2D body in Rigidbody2D.All.ToArray())
            {
                if (body == null || !body.simulated) continue;
                GameObject go = body.gameObject;
                if (go == null || !go.Live) continue;
                body.Step(dt);
            }
            SendTriggers();
        }

        // OnTriggerEnter2D, once per new overlap, for pairs with a trigger and a simulated body (not both on the same body).
        static void SendTriggers()
        {
            List<Collider2D> live = Collider2D.LiveColliders();
            int count = live.Count;
            WorldShape[] shapes = new WorldShape[count];
            Rigidbody2D[] bodies = new Rigidbody2D[count];
            for (int i = 0; i < count; i++)
            {
                shapes[i] = live[i].GetWorldShape();
                bodies[i] = live[i].AttachedBody;
            }
            HashSet<long> now = new HashSet<long>();
            List<KeyValuePair<Collider2D, Collider2D>> entered = new List<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    if (!live[i].isTrigger && !live[j].isTrigger) continue;
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue;
                    if (ignored_layers[live[i].gameObject.layer, live[j].gameObject.layer]) continue;
                    if (!WorldShape.Overlap(shapes[i], shapes[j])) continue;
                    long key = PairKey(live[i], live[j]);
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add(new KeyValuePair<Collider2D, Collider2D>(live[i], live[j]));
                }
            }
            touching.Clear();
            touching.UnionWith(now);
            foreach (KeyValuePair<Collider2D, Collider2D> pair in entered)
            {
                Collider2D a = pair.Key, b = pair.Value;
                if (a == null || b == null) continue;
                a.gameObject.SendMessageToBehaviours("OnTriggerEnter2D", b);
                if (a == null || b == null) continue;
                b.gameObject.SendMessageToBehaviours("OnTriggerEnter2D", a);
            }
        }

        static long PairKey(Collider2D a, Collider2D b)
        {
            int ia = a.GetInstanceID(), ib = b.GetInstanceID();
            if (ia > ib) { int t = ia; ia = ib; ib = t; }
            return ((long)ia << 32) | (uint)ib;
        }
    }
}
