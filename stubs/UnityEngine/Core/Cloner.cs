// Stand-in for the Unity engine: Instantiate's copying of a whole hierarchy, its components and their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Copies a GameObject hierarchy. Field values are copied by reflection (private and inherited ones too,
    /// not [NonSerialized] ones, as Unity's serialization); references to objects inside the copied hierarchy point to
    /// the copies; arrays, lists and serializable data objects are copied, other objects are shared.</summary>
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, bool> s_StructNeedsCopy = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).gameObject;
            if (source == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<GameObject> sources = new List<GameObject>();
            source.CollectSubtree(sources);

            // The nodes, linked to their parents without any message.
            foreach (GameObject src in sources)
            {
                GameObject dst = new GameObject(src.name, src.transform is RectTransform, true);
                dst.layer = src.layer;
                dst.tag = src.tag;
                if (!src.activeSelf) dst.SetActiveSilently(false);
                dst.transform.CopyLocalFrom(src.transform);
                map[src] = dst;
                map[src.transform] = dst.transform;
                if (src != source)
                {
                    Transform p = (Transform)map[src.transform.parent];
                    dst.transform.parentTransform = p;
                    p.children.Add(dst.transform);
                }
            }
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";

            // The components, built through their constructors, then their fields.
            List<Component> srcComponents = new List<Component>();
            foreach (GameObject src in sources)
            {
                GameObject dst = (GameObject)map[src];
                foreach (Component c in src.components)
                {
                    if (c is Transform || c.destroyed) continue;
                    Component copy = dst.CreateComponent(c.GetType());
                    dst.components.Add(copy);
                    map[c] = copy;
                    srcComponents.Add(c);
                }
            }
            foreach (Component c in srcComponents)
            {
                Component copy = (Component)map[c];
                CopyFields(c, copy, map);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)copy).SetEnabledSilently(b.enabled);
            }

            // Where the copy goes.
            Transform rt = root.transform;
            Transform st = source.transform;
            if (hasPose)
            {
                Link(rt, parent);
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent != null && !worldSpace)
            {
                Link(rt, parent);
            }
            else
            {
                Vector3 pos = st.position;
                Quaternion rot = st.rotation;
                Link(rt, parent);
                rt.position = pos;
                rt.rotation = rot;
            }

            foreach (Component c in srcComponents)
            {
                MonoBehaviour mb = map[c] as MonoBehaviour;
                if (mb != null) Engine.RegisterBehaviour(mb);
            }

            // Awake / OnEnable at once when the copy is active in the scene.
            List<GameObject> copies = new List<GameObject>();
            root.CollectSubtree(copies);
            foreach (GameObject go in copies)
                if (go.Live) go.OnBecameLive();

            return (Object)map[original];
        }

        private static void Link(Transform t, Transform parent)
        {
            if (parent == null) return;
            t.parentTransform = parent;
            parent.children.Add(t);
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                // Every instance field below the Unity base classes is copied, private ones
                // without [SerializeField] included, unless marked [NonSerialized]; Unity's
                // Instantiate copies only the fields its serializer handles and leaves the rest as
                // the new object's constructor set them.
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null reference stays null here, while Unity's serializer gives a null field of a
            // [Serializable] class type a new instance in the copy.
            if (v == null) return null;
            object mapped;
            Object uo = v as Object;
            if (uo != null) return map.TryGetValue(uo, out mapped) ? mapped : uo;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            Delegate d = v as Delegate;
            // Delegates are carried over, retargeted to the copied objects; Unity does not
            // serialize delegates, so its copies do not get them.
            if (d != null) return RemapDelegate(d, map);
            if (t.IsValueType)
            {
                if (!StructNeedsCopy(t)) return v;
                // v is a boxed copy already: fix its fields in place.
                foreach (FieldInfo f in AllFields(t))
                    if (!f.IsLiteral) f.SetValue(v, CopyValue(f.GetValue(v), map));
                return v;
            }
            // An object reached through several fields is copied once and stays shared in the
            // copy; Unity serializes plain data objects inline, so each field gets its own copy.
            if (map.TryGetValue(v, out mapped)) return mapped;

            Array array = v as Array;
            if (array != null)
            {
                if (array.Rank != 1) return array.Clone();
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string))
                {
                    Array plain = (Array)array.Clone();
                    map[v] = plain;
                    return plain;
                }
                Array copy = Array.CreateInstance(et, array.Length);
                map[v] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object item in (IList)v) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Dictionaries are copied here, and multi-dimensional arrays are cloned above; Unity
            // serializes neither kind, so its copies do not carry their contents.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry e in (IDictionary)v) copy[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return copy;
            }
            if (!IsData(t)) return v;

            object obj = NewInstance(t);
            map[v] = obj;
            foreach (FieldInfo f in AllFields(t))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                f.SetValue(obj, CopyValue(f.GetValue(v), map));
            }
            return obj;
        }

        // Plain data to copy: [Serializable] classes of the game, and the stand-in's own helper classes.
        private static bool IsData(Type t)
        {
            if (t.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
            if (t.Assembly == typeof(Object).Assembly) return true;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
            string asm = t.Assembly.GetName().Name;
            return !(asm.StartsWith("System") || asm == "mscorlib" || asm == "netstandard");
        }

        // A struct holding references (to remap or copy), not only plain values.
        private static bool StructNeedsCopy(Type t)
        {
            bool needs;
            if (s_StructNeedsCopy.TryGetValue(t, out needs)) return needs;
            s_StructNeedsCopy[t] = false;
            foreach (FieldInfo f in AllFields(t))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                if (!ft.IsValueType || StructNeedsCopy(ft)) { needs = true; break; }
            }
            s_StructNeedsCopy[t] = needs;
            return needs;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(InstanceFields)) yield return f;
        }

        private static object NewInstance(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                try { return ctor.Invoke(null); }
                catch (TargetInvocationException) { }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        private static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] parts = d.GetInvocationList();
            bool changed = false;
            for (int i = 0; i < parts.Length; i++)
            {
                object target;
                if (parts[i].Target != null && map.TryGetValue(parts[i].Target, out target))
                {
                    parts[i] = Delegate.CreateDelegate(parts[i].GetType(), target, parts[i].Method);
                    changed = true;
                }
            }
            return changed ? Delegate.Combine(parts) : d;
        }
    }
}
