// Stand-in for the Unity engine: the frame driver (the Unity player's loop), scenes and the object registry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Stand-in extra: drives the frames, loads the scenes the start registers, keeps every object.</summary>
    public static class Engine
    {
        internal enum FramePhase { Outside, Start, Update, Coroutines, Physics, LateUpdate, EndOfFrame, Destroy }

        private struct Delayed
        {
            public Object target;
            public double due;
        }

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_Marked = new List<Object>();
        private static readonly List<Delayed> s_Delayed = new List<Delayed>();
        private static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();
        private static readonly List<AsyncOperation> s_AsyncLoads = new List<AsyncOperation>();
        private static int s_PendingScene = -1;

        internal static FramePhase Phase = FramePhase.Outside;
        internal static double TimeExact;
        internal static double UnscaledTimeExact;
        internal static double LevelTimeExact;
        internal static int ActiveScene = -1;

        /// <summary>Set by Application.Quit(): the start ends its loop.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>The builder creates the objects of the scene with that build index.</summary>
        public static void RegisterScene(int buildIndex, Action builder)
        {
            if (builder == null) throw new ArgumentNullException("builder");
            s_Scenes[buildIndex] = builder;
        }

        /// <summary>Destroys the current scene's objects (except the DontDestroyOnLoad ones) and builds that scene, at once.</summary>
        public static void LoadScene(int buildIndex)
        {
            if (!s_Scenes.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded: no builder registered");
                return;
            }
            foreach (GameObject go in s_Objects.ToArray())
                if (go.InScene && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            Compact();
            ActiveScene = buildIndex;
            LevelTimeExact = 0;
            // As in Unity, every object of the scene exists before the first Awake: hold the wake-ups back while the builder runs.
            s_Building = true;
            try { s_Scenes[buildIndex](); }
            finally { s_Building = false; }
            List<MonoBehaviour> held = new List<MonoBehaviour>(s_Held);
            s_Held.Clear();
            foreach (MonoBehaviour mb in held)
                if (!mb.destroyed && mb.gameObject != null && mb.gameObject.Live) mb.Activate();
        }

        private static readonly List<Action> s_NextFrame = new List<Action>();

        // An outside service's answer, delivered at the start of the next frame (as a callback from the device would be).
        internal static void NextFrame(Action action) { s_NextFrame.Add(action); }

        private static bool s_Building;
        private static readonly List<MonoBehaviour> s_Held = new List<MonoBehaviour>();

        internal static bool DeferActivation(MonoBehaviour mb)
        {
            if (!s_Building) return false;
            if (!s_Held.Contains(mb)) s_Held.Add(mb);
            return true;
        }

        /// <summary>Every live GameObject of the loaded scene and the kept ones.</summary>
        public static IEnumerable<GameObject> Objects
        {
            get
            {
                List<GameObject> list = new List<GameObject>();
                foreach (GameObject go in s_Objects)
                    if (go.InScene) list.Add(go);
                return list;
            }
        }

        /// <summary>Stand-in extra: a new GameObject that is a prefab, out of the scene: its scripts get no message,
        /// it is not found, not updated, survives scene loads; Instantiate makes live copies of it. Children parented
        /// under it become part of the prefab (parent them before adding components, so that no Awake runs).</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        /// <summary>Takes a GameObject out of the scene into a prefab (see CreatePrefab); no message is sent.</summary>
        internal static void MakeAsset(GameObject go)
        {
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            go.isAsset = true;
        }

        /// <summary>One frame of dt seconds of real time.</summary>
        public static void Frame(float dt)
        {
            if (dt < 0f || float.IsNaN(dt)) dt = 0f;
            float scaled = dt * Time.timeScale;
            Time.frameCountValue++;
            Time.unscaledDeltaTimeValue = dt;
            Time.deltaTimeValue = scaled;
            TimeExact += scaled;
            UnscaledTimeExact += dt;
            LevelTimeExact += scaled;

            ProcessSceneLoads(true);
            Action[] later = s_NextFrame.ToArray();
            s_NextFrame.Clear();
            foreach (Action a in later) a();

            Phase = FramePhase.Start;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.started && Runs(mb) && !mb.IsDestroyed)
                {
                    mb.started = true;
                    LifeCycle.Call(mb, "Start");
                }

            Phase = FramePhase.Update;
            CallAll("Update");

            Phase = FramePhase.Coroutines;
            RunCoroutines(Coroutine.Phase.Normal);

            Phase = FramePhase.Physics;
            Physics2D.Simulate(scaled);
            RunCoroutines(Coroutine.Phase.Fixed);

            Phase = FramePhase.LateUpdate;
            CallAll("LateUpdate");

            Phase = FramePhase.EndOfFrame;
            RunCoroutines(Coroutine.Phase.EndOfFrame);

            Phase = FramePhase.Destroy;
            for (int i = 0; i < s_Delayed.Count; i++)
            {
                if (s_Delayed[i].due > TimeExact + 1e-6) continue;
                Mark(s_Delayed[i].target);
                s_Delayed.RemoveAt(i--);
            }
            ProcessDestroys();
            ProcessSceneLoads(false);
            Input.EndFrame();
            Phase = FramePhase.Outside;
        }

        /// <summary>Forgets every object, scene, resource and the time (for tests starting afresh).</summary>
        public static void Reset()
        {
            // As when the player quits: the scene's objects get OnDestroy, so the game's own registries empty themselves.
            foreach (GameObject go in s_Objects.ToArray())
                if (go.InScene && go.transform.parent == null) DestroyNow(go);
            foreach (GameObject go in s_Objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            foreach (Coroutine c in s_Coroutines) c.done = true;
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Marked.Clear();
            s_Delayed.Clear();
            s_Scenes.Clear();
            s_AsyncLoads.Clear();
            s_PendingScene = -1;
            s_NextFrame.Clear();
            Resources.Clear();
            Phase = FramePhase.Outside;
            TimeExact = 0;
            UnscaledTimeExact = 0;
            LevelTimeExact = 0;
            ActiveScene = -1;
            Time.ResetValues();
            QuitRequested = false;
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go) { s_Objects.Add(go); }

        internal static void RegisterBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static void RegisterCoroutine(Coroutine c) { s_Coroutines.Add(c); }

        // The scene's objects (and kept ones), in creation order; safe while objects are created.
        internal static IEnumerable<GameObject> LiveSnapshot()
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                GameObject go = s_Objects[i];
                if (go.InScene) yield return go;
            }
        }

        // ---- frame parts ----

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject != null && mb.gameObject.Live;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.started && Runs(mb) && LifeCycle.Has(mb, message)) LifeCycle.Call(mb, message);
        }

        private static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (!c.done && !c.owner.destroyed && c.Ready(phase)) c.Step();
            s_Coroutines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) s_Delayed.Add(new Delayed { target = obj, due = TimeExact + t });
            else Mark(obj);
        }

        private static void Mark(Object obj)
        {
            if (obj.destroyed || obj.markedForDestroy) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj.markedForDestroy = true;
            s_Marked.Add(obj);
        }

        private static void ProcessDestroys()
        {
            for (int round = 0; round < 8 && s_Marked.Count > 0; round++)
            {
                Object[] batch = s_Marked.ToArray();
                s_Marked.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
            Compact();
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> subtree = new List<GameObject>();
                go.CollectSubtree(subtree);
                foreach (GameObject g in subtree)
                    foreach (Component c in g.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && !mb.destroyed) mb.SendDestroyMessages();
                    }
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
                foreach (GameObject g in subtree)
                {
                    g.destroyed = true;
                    g.markedForDestroy = false;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null) mb.SendDestroyMessages();
                comp.destroyed = true;
                comp.markedForDestroy = false;
                if (comp.gameObject != null) comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
            obj.markedForDestroy = false;
        }

        private static void Compact()
        {
            s_Objects.RemoveAll(g => g.destroyed);
            s_Behaviours.RemoveAll(b => b.destroyed);
            s_Coroutines.RemoveAll(c => c.done || c.owner.destroyed);
            s_Delayed.RemoveAll(d => d.target.destroyed);
        }

        // ---- scene loading requested by the game ----

        internal static void RequestScene(int buildIndex) { s_PendingScene = buildIndex; }

        internal static AsyncOperation RequestSceneAsync(int buildIndex)
        {
            AsyncOperation op = new AsyncOperation();
            op.sceneIndex = buildIndex;
            op.startFrame = Time.frameCount;
            s_AsyncLoads.Add(op);
            return op;
        }

        private static void ProcessSceneLoads(bool frameStart)
        {
            if (s_PendingScene >= 0)
            {
                int index = s_PendingScene;
                s_PendingScene = -1;
                LoadScene(index);
            }
            if (!frameStart) return;
            foreach (AsyncOperation op in s_AsyncLoads.ToArray())
            {
                if (op.startFrame >= Time.frameCount) continue;
                if (!op.allowSceneActivation)
                {
                    op.progressValue = 0.9f;
                    continue;
                }
                s_AsyncLoads.Remove(op);
                LoadScene(op.sceneIndex);
                op.Complete();
            }
        }
    }
}
