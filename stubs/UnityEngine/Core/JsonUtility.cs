// Stand-in for the Unity engine: JsonUtility, JSON of an object's public and [SerializeField] fields (System.Text.Json).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static JsonSerializerOptions s_Compact;
        private static JsonSerializerOptions s_Pretty;

        private static JsonSerializerOptions Options(bool pretty)
        {
            if (s_Compact == null)
            {
                s_Compact = Make(false);
                s_Pretty = Make(true);
            }
            return pretty ? s_Pretty : s_Compact;
        }

        private static JsonSerializerOptions Make(bool pretty)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UnityContract);
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = pretty,
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver
            };
        }

        // As Unity: the fields that are public or [SerializeField] (not [NonSerialized]), no properties;
        // engine object references are left out; objects without a parameterless constructor are still made.
        private static void UnityContract(JsonTypeInfo info)
        {
            // Dictionary and other collection kinds keep the default System.Text.Json contract, so
            // a Dictionary field is written and read here. Unity's serializer skips Dictionary
            // fields.
            if (info.Kind != JsonTypeInfoKind.Object) return;
            Type type = info.Type;
            info.Properties.Clear();
            foreach (FieldInfo f in Fields(type))
            {
                FieldInfo field = f;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                p.Get = obj => field.GetValue(obj);
                p.Set = (obj, value) => field.SetValue(obj, value);
                info.Properties.Add(p);
            }
            if (info.CreateObject == null && !type.IsAbstract && !type.IsInterface)
                info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public readonly fields pass this check and are serialized here. Unity's
                    // serializer skips readonly fields.
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || f.IsInitOnly && !f.IsPublic) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    yield return f;
                }
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize(json, type, Options(false));
        }

        /// <summary>Sets the fields of objectToOverwrite that the JSON names.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonSerializerOptions options = Options(false);
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (FieldInfo f in Fields(objectToOverwrite.GetType()))
                {
                    JsonElement value;
                    if (doc.RootElement.TryGetProperty(f.Name, out value))
                        f.SetValue(objectToOverwrite, value.Deserialize(f.FieldType, options));
                }
            }
        }
    }
}
