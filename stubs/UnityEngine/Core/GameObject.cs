// Stand-in for the Unity engine: GameObject, a named node holding a Transform and components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private Transform m_Transform;
        internal readonly List<Component> components = new List<Component>();
        private bool m_ActiveSelf = true;

        // Root-level flags: a prefab kept out of the scene, an object kept across scene loads.
        internal bool isAsset;
        internal bool keepOnLoad;

        /// <summary>
        /// A plain field with no range check, so any int is kept. Unity's layer property accepts
        /// only 0 to 31 and logs an error for any other value.
        /// </summary>
        public int layer;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            SetName(name);
            bool rect = false;
            if (components != null)
                foreach (Type t in components)
                    if (t == typeof(RectTransform)) rect = true;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.AttachTo(this);
            this.components.Add(m_Transform);
            Engine.RegisterGameObject(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Used by Instantiate: a bare node whose components the cloner fills in.
        internal GameObject(string name, bool rectTransform, bool register)
        {
            SetName(name);
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.AttachTo(this);
            components.Add(m_Transform);
            if (register) Engine.RegisterGameObject(this);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored, and null becomes "Untagged". Unity throws a UnityException
            // when a tag is assigned that is not defined in its tag list.
            set { m_Tag = value ?? "Untagged"; }
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false here.
        /// Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        /// <summary>Part of the running scene (not a prefab, not destroyed).</summary>
        internal bool InScene
        {
            get { return !destroyed && !m_Transform.root.gameObject.isAsset; }
        }

        internal bool Live { get { return InScene && activeInHierarchy; } }

        internal override bool OwnerMarked()
        {
            for (Transform t = m_Transform.parent; t != null; t = t.parent)
                if (t.gameObject.markedForDestroy) return true;
            return false;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(subtree);
            bool[] before = new bool[subtree.Count];
            for (int i = 0; i < subtree.Count; i++) before[i] = subtree[i].Live;
            m_ActiveSelf = value;
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject go = subtree[i];
                bool now = go.Live;
                if (now == before[i]) continue;
                if (now) go.OnBecameLive();
                else go.OnBecameDead();
            }
        }

        // Used by Instantiate before the copy has components.
        internal void SetActiveSilently(bool value) { m_ActiveSelf = value; }

        internal void CollectSubtree(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform c in m_Transform.children) c.gameObject.CollectSubtree(list);
        }

        // The object just became active in the running scene: Awake / OnEnable its behaviours.
        internal void OnBecameLive()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || mb.gameObject != this || !Live) continue;
                mb.Activate();
            }
        }

        // The object just stopped being active: OnDisable, and its coroutines stop.
        internal void OnBecameDead()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                mb.Deactivate();
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException("componentType");
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a concrete Component type");
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            if (NeedsRectTransform(componentType) && !(m_Transform is RectTransform))
                ReplaceTransform(new RectTransform());
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);

            Component c = CreateComponent(componentType);
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.RegisterBehaviour(mb);
                if (Live) mb.Activate();
            }
            return c;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            c.AttachTo(this);
            return c;
        }

        private static bool NeedsRectTransform(Type t)
        {
            return t.Namespace == "UnityEngine.UI" || t == typeof(Canvas);
        }

        // Turns the Transform into a RectTransform (UI nodes), keeping place, parent and children.
        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.AttachTo(this);
            replacement.CopyLocalFrom(old);
            Transform parent = old.parent;
            if (parent != null)
            {
                int index = parent.children.IndexOf(old);
                parent.children[index] = replacement;
                replacement.parentTransform = parent;
            }
            foreach (Transform c in old.children)
            {
                replacement.children.Add(c);
                c.parentTransform = replacement;
            }
            old.children.Clear();
            old.parentTransform = null;
            components[components.IndexOf(old)] = replacement;
            m_Transform = replacement;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive, false);
            return list.ToArray();
        }

        private bool CollectInChildren<T>(List<T> list, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (Component c in components)
                if (!c.destroyed && c is T)
                {
                    list.Add((T)(object)c);
                    if (firstOnly) return true;
                }
            foreach (Transform child in m_Transform.children)
                if (child.gameObject.CollectInChildren(list, includeInactive, firstOnly) && firstOnly) return true;
            return false;
        }

        /// <summary>Calls method (private or inherited too) with arg, or with no argument if it takes none, on every
        /// enabled MonoBehaviour of this object that has it.</summary>
        internal void SendMessageToBehaviours(string method, object arg)
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed || !mb.enabled) continue;
                MethodInfo m = LifeCycle.FindMessage(mb.GetType(), method, arg);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                LifeCycle.Invoke(mb, m, ps.Length == 0 ? null : new object[] { arg });
            }
        }

        // ---- lookup ----

        /// <summary>The active object of the scene (or of the kept ones) with this name, or at the end of this path.</summary>
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            string last = parts[parts.Length - 1];
            foreach (GameObject go in Engine.LiveSnapshot())
            {
                if (go.GetName() != last || go.IsDestroyed || !go.activeInHierarchy) continue;
                Transform t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.gameObject.GetName() != parts[i]) { ok = false; break; }
                }
                if (ok && rooted && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub. Unity throws a UnityException for it.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.LiveSnapshot())
                if (go.m_Tag == tag && !go.IsDestroyed && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    }
}
