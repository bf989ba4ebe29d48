// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts (life cycle state and coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        // OnEnable was called and OnDisable not yet.
        internal bool enableSent;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // ---- life cycle, driven by GameObject and Engine ----

        // The behaviour's object is active in the running scene: Awake once, then OnEnable if enabled.
        internal void Activate()
        {
            if (Engine.DeferActivation(this)) return;
            if (!awoken)
            {
                awoken = true;
                LifeCycle.Call(this, "Awake");
                if (destroyed || gameObject == null || !gameObject.Live) return;
            }
            if (enabled && !enableSent)
            {
                enableSent = true;
                LifeCycle.Call(this, "OnEnable");
            }
        }

        // The behaviour's object stopped being active: OnDisable, and its coroutines stop.
        internal void Deactivate()
        {
            if (enableSent)
            {
                enableSent = false;
                LifeCycle.Call(this, "OnDisable");
            }
            StopAllCoroutines();
        }

        internal void OnEnabledChanged()
        {
            if (destroyed || gameObject == null || !awoken || !gameObject.Live) return;
            if (enabled && !enableSent)
            {
                enableSent = true;
                LifeCycle.Call(this, "OnEnable");
            }
            else if (!enabled && enableSent)
            {
                enableSent = false;
                LifeCycle.Call(this, "OnDisable");
            }
        }

        // Destruction at the end of the frame: OnDisable, OnDestroy (if it ever woke), coroutines stop.
        internal void SendDestroyMessages()
        {
            if (enableSent)
            {
                enableSent = false;
                LifeCycle.Call(this, "OnDisable");
            }
            StopAllCoroutines();
            if (awoken) LifeCycle.Call(this, "OnDestroy");
            StopAllCoroutines();
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
            if (destroyed || gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            Engine.RegisterCoroutine(c);
            c.Step();
            return c;
        }

        /// <summary>
        /// The stub has only the enumerator and Coroutine forms, whereas Unity also starts and
        /// stops coroutines by method name through string overloads.
        /// </summary>
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in coroutines.ToArray())
                if (ReferenceEquals(c.routine, routine)) c.Stop();
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
            coroutines.Clear();
        }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Finds and calls the script messages (Awake, Update, ...) by name, private and inherited ones too.</summary>
    internal static class LifeCycle
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo Find(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_Cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_Cache[type] = byName;
            }
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) { found = m; break; }
            }
            byName[name] = found;
            return found;
        }

        // A message taking arg (or nothing).
        internal static MethodInfo FindMessage(Type type, string name, object arg)
        {
            MethodInfo noArg = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                        return m;
                    if (ps.Length == 0 && noArg == null) noArg = m;
                }
            }
            return noArg;
        }

        internal static void Call(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return;
            object result = Invoke(target, m, null);
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !target.destroyed && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
        }

        internal static bool Has(MonoBehaviour target, string name)
        {
            return Find(target.GetType(), name) != null;
        }

        // Calls m; an exception is logged, as Unity does, and the game goes on.
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
