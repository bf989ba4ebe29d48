// Stand-in for the Unity engine: Resources, the assets the start registers under a path (prefabs, sprites, text assets).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        /// <summary>Stand-in extra: what Load returns for that path. A GameObject becomes a prefab (taken out of the
        /// scene: no messages, not found, not updated); Instantiate makes live copies of it.</summary>
        public static void Register(string path, Object asset)
        {
            if (path == null) throw new ArgumentNullException("path");
            GameObject go = asset as GameObject;
            if (go != null) Engine.MakeAsset(go);
            s_Assets[path] = asset;
        }

        internal static void Clear() { s_Assets.Clear(); }

        public static Object Load(string path)
        {
            Object asset;
            if (path == null || !s_Assets.TryGetValue(path, out asset) || asset == null) return null;
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            if (asset == null) return null;
            if (systemTypeInstance != null && !systemTypeInstance.IsInstanceOfType(asset)) return null;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Nothing to unload in the stand-in.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
