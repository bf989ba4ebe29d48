// Stand-in for the Unity engine: Object, the base of every engine object (null rule, Destroy, Instantiate, DontDestroyOnLoad).
using System;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;

        private int m_InstanceId = ++s_NextId;
        private string m_Name;

        // Destroyed for good: compares equal to null from now on.
        internal bool destroyed;
        // Destroy was called and takes effect at the end of the frame.
        internal bool markedForDestroy;

        /// <summary>True once the object is destroyed or marked for destruction.</summary>
        internal bool IsDestroyed { get { return destroyed || markedForDestroy || OwnerMarked(); } }

        // A component of a marked object, or an object under a marked parent.
        internal virtual bool OwnerMarked() { return false; }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }

        internal virtual void SetName(string value) { m_Name = value; }

        public int GetInstanceID() { return m_InstanceId; }

        internal void NewInstanceId() { m_InstanceId = ++s_NextId; }

        public override int GetHashCode() { return m_InstanceId; }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && o == null) return false;
            return Same(this, o);
        }

        public override string ToString()
        {
            return (destroyed ? "null" : name) + " (" + GetType().FullName + ")";
        }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        private static bool Same(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) { return Same(a, b); }

        public static bool operator !=(Object a, Object b) { return !Same(a, b); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- destruction ----

        /// <summary>Destroys obj at the end of the frame (or t seconds of game time later). Repeated calls are harmless.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Keeps the object (its root) when a new scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            // Marks the root even when target is a child; Unity applies DontDestroyOnLoad only to
            // root objects and warns for others.
            go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, true, position, rotation);
        }

        /// <summary>A shallow copy with a new identity, for assets (sprites, materials...) given to Instantiate.</summary>
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.NewInstanceId();
            copy.destroyed = false;
            copy.markedForDestroy = false;
            return copy;
        }
    }
}
