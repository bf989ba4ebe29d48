// Stand-in for Unity engine: UnityEngine.Events (UnityAction, UnityEvent) — keeps and calls its listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>Listeners of an event. Runtime listeners are delegates (not kept by Instantiate, as in Unity);
    /// persistent calls (what a scene or prefab holds) name a method on a component found by its path relative to
    /// the event's owner, so that a clone calls its own component.</summary>
    public abstract class UnityEventBase
    {
        [NonSerialized] internal Component owner;
        [SerializeField] private List<PersistentCall> persistent = new List<PersistentCall>();

        [Serializable]
        private class PersistentCall
        {
            public Object target;       // direct target when the event has no owner
            public int ups;             // parents to climb from the owner's transform
            public string down;         // path below that ancestor ("" = the ancestor itself)
            public Type type;           // component type (null = the GameObject)
            public string method;
            public object[] args;
        }

        /// <summary>Stand-in extra: a persistent call, as a Unity scene wires it in the Inspector
        /// (target component, method name, optional arguments). Methods may be private.</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] args)
        {
            if (target == null) throw new ArgumentNullException("target");
            PersistentCall call = new PersistentCall { target = target, method = methodName, args = args ?? new object[0] };
            Component targetComponent = target as Component;
            GameObject targetObject = targetComponent != null ? targetComponent.gameObject : target as GameObject;
            call.type = targetComponent != null ? target.GetType() : null;
            if (owner != null && targetObject != null)
            {
                Transform from = owner.transform;
                Transform to = targetObject.transform;
                // find the nearest common ancestor
                int ups = 0;
                for (Transform a = from; a != null; a = a.parent, ups++)
                {
                    string down = RelativePath(a, to);
                    if (down != null)
                    {
                        call.ups = ups;
                        call.down = down;
                        call.target = null;
                        break;
                    }
                }
            }
            persistent.Add(call);
        }

        private static string RelativePath(Transform ancestor, Transform t)
        {
            List<string> names = new List<string>();
            for (Transform c = t; c != null; c = c.parent)
            {
                if (c == ancestor)
                {
                    names.Reverse();
                    return string.Join("/", names);
                }
                names.Add(c.name);
            }
            return null;
        }

        /// <summary>Number of persistent calls.</summary>
        public int GetPersistentEventCount() { return persistent.Count; }

        internal void CopyPersistentTo(UnityEventBase other)
        {
            other.persistent = new List<PersistentCall>(persistent);
        }

        protected void InvokePersistent()
        {
            foreach (PersistentCall call in persistent.ToArray())
            {
                object target = Resolve(call);
                if (target == null) continue;
                MethodInfo m = FindMethod(target.GetType(), call.method, call.args.Length);
                if (m == null)
                {
                    Debug.LogError("UnityEvent: no method " + call.method + " on " + target.GetType().Name);
                    continue;
                }
                m.Invoke(target, call.args.Length == 0 ? null : call.args);
            }
        }

        private object Resolve(PersistentCall call)
        {
            if (call.target != null || call.down == null)
                return call.target == null ? null : (object)call.target;
            if (owner == null) return null;
            Transform t = owner.transform;
            for (int i = 0; i < call.ups && t != null; i++) t = t.parent;
            if (t == null) return null;
            if (call.down.Length > 0) t = t.Find(call.down);
            if (t == null) return null;
            if (call.type == null) return t.gameObject;
            Component c = t.gameObject.GetComponent(call.type);
            return c == null ? null : c;
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount)
                        return m;
            }
            return null;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void RemoveListener(UnityAction call) { listeners.Remove(call); }

        /// <summary>Removes the listeners added from code (not the persistent ones), as in Unity.</summary>
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}
