// Stand-in for the Unity engine (UnityEngine), not the real engine: the frame loop the host drives.
// Not Unity API: Engine is the host's hook. Step(dt) runs one frame as Unity does (Start, Update,
// coroutines, LateUpdate, OnPostRender, end of frame, destroys, level loads); Quit() sends
// OnApplicationQuit; AddScene(name, build) registers the code that builds a level's objects;
// AddPrefab(name, build) the code that builds a prefab that Resources or a bundle loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
                static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_MethodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static readonly List<string> s_OpenedUrls = new List<string>();
        static readonly Dictionary<string, Func<GameObject>> s_PrefabBuilders = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
        static int s_BuildingPrefab;
        static bool s_InFrame;
        static PendingLoad s_PendingLoad;

        class PendingDestroy { public Object target; public float dueTime; }
        class PendingLoad { public int index; public AsyncOperation operation; }

        #region Host hooks
        /// <summary>Registers a level: its index is the order of registration (Unity's build settings list).
        /// build() creates the level's objects when Application.LoadLevel(Async) loads it; they get Awake and
        /// OnEnable after build() returns, so it can set their fields first, as the inspector does.</summary>
        public static void AddScene(string name, Action build)
        {
            s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Runs one frame of dt seconds (scaled by Time.timeScale).</summary>
        public static void Step(float dt)
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            s_InFrame = true;
            try
            {
                Time.Advance(dt);
                RunStarts();
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "Update");
                }
                RunOperations();
                RunCoroutines(false);
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate");
                }
                RunDestroys();
                RunRender();
                RunCoroutines(true);
                RunDestroys();
                RunLevelLoad();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        /// <summary>Runs frames of dt seconds in real time (sleeping dt after each) until done() is true or
        /// maxFrames have run; returns done(). Network replies arrive in real time, so waits on them use this.</summary>
        public static bool StepUntil(Func<bool> done, float dt, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Step(dt);
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(dt));
            }
            return done();
        }

        /// <summary>Ends the application: OnApplicationQuit to the behaviours of active objects, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Awoken && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnApplicationQuit");
            }
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && (object)go.transform.parent == null) DestroyNow(go);
            }
            PlayerPrefs.Save();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour (the app going to or from the background).</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Awoken && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnApplicationPause", paused);
            }
        }

        /// <summary>Set by Application.Quit(); the host ends its loop and calls Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Debug.Log output to the console (on by default; Application's log callbacks run either way).</summary>
        public static bool LogToConsole = true;

        /// <summary>The key goes down in the next frame (Input.GetKeyDown, then Input.GetKey until released).</summary>
        public static void PressKey(KeyCode key) { Input.KeyDown(key); }

        /// <summary>The key goes up in the next frame (Input.GetKeyUp).</summary>
        public static void ReleaseKey(KeyCode key) { Input.KeyUp(key); }

        /// <summary>URLs given to Application.OpenURL, in order.</summary>
        public static IList<string> OpenedUrls { get { return s_OpenedUrls; } }

        internal static void RecordUrl(string url) { s_OpenedUrls.Add(url); }

        /// <summary>Registers how to build the prefab loaded by that name: a Resources path ("Heroes/Zeus") or a
        /// bundle asset name ("Zeus"). Resources.Load and AssetBundle.Load then give it instead of a blank placeholder.
        /// Objects made inside build() are assets: they get no messages.</summary>
        public static void AddPrefab(string name, Func<GameObject> build)
        {
            s_PrefabBuilders[name] = build;
        }

        /// <summary>The registered prefab for a path (or its last part), or a blank one named like it.</summary>
        internal static GameObject LoadPrefab(string path)
        {
            string name = path.TrimEnd('/');
            int slash = name.LastIndexOf('/');
            string shortName = slash < 0 ? name : name.Substring(slash + 1);
            Func<GameObject> build;
            if (!s_PrefabBuilders.TryGetValue(name, out build)) s_PrefabBuilders.TryGetValue(shortName, out build);
            GameObject go = null;
            s_BuildingPrefab++;
            try
            {
                go = build != null ? build() : new GameObject(shortName);
            }
            finally
            {
                s_BuildingPrefab--;
            }
            return MakePrefab(go);
        }

        /// <summary>True while a prefab or a level is built: new objects wait for their messages.</summary>
        internal static bool BuildingPrefab { get { return s_BuildingPrefab > 0; } }

        /// <summary>Turns a scene object into an asset (a prefab): out of the scene, no messages, kept across loads.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
            {
                GameObject g = t.gameObject;
                g.m_IsAsset = true;
                g.m_Building = false;
                RemoveRef(s_GameObjects, g);
                foreach (Component c in g.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null)
                    {
                        RemoveRef(s_Behaviours, mb);
                        StopCoroutines(mb, null, null, null);
                    }
                }
            }
            return go;
        }

        /// <summary>Live scene objects (not assets, not destroyed), in creation order.</summary>
        public static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
            {
                if (!go.m_Destroyed && !go.m_IsAsset && !go.m_Building) list.Add(go);
            }
            return list;
        }
        #endregion

        #region Registry
        /// <summary>Removes by reference: Object.Equals treats every destroyed object as null.</summary>
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        internal static Type FindTypeByName(string className)
        {
            Type found = null;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(className, false);
                if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
                if (found != null) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type candidate in types)
                {
                    if (candidate != null && candidate.Name == className && typeof(Component).IsAssignableFrom(candidate))
                    {
                        found = candidate;
                        break;
                    }
                }
            }
            return found;
        }
        #endregion

        #region Messages
        /// <summary>Finds an instance method by name in the class and its bases (private too), with at most one
        /// parameter, preferring the given parameter count.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int preferredParams)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_MethodCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_MethodCache[type] = byName;
            }
            string key = preferredParams == 0 ? name : name + "/" + preferredParams;
            MethodInfo found;
            if (byName.TryGetValue(key, out found)) return found;
            MethodInfo other = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int count = m.GetParameters().Length;
                    if (count == preferredParams) { found = m; break; }
                    if (count <= 1 && other == null) other = m;
                }
            }
            if (found == null) found = other;
            byName[key] = found;
            return found;
        }

        internal static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m != null && m.GetParameters().Length == 0) Invoke(mb, m, null);
        }

        internal static void CallMessage(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (m != null) Invoke(mb, m, arg);
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object arg)
        {
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
            object result = null;
            try
            {
                result = m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
                return null;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, null);
            return result;
        }
        #endregion

        #region Lifecycle
        /// <summary>Awake (once) then OnEnable (if enabled) for a behaviour on an active object.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                CallMessage(mb, "Awake");
            }
            if (mb.m_Destroyed || !mb.gameObject.IsLive) return;
            if (mb.m_Enabled && !mb.m_EnableSent)
            {
                mb.m_EnableSent = true;
                CallMessage(mb, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour mb)
        {
            if (!mb.m_EnableSent) return;
            mb.m_EnableSent = false;
            CallMessage(mb, "OnDisable");
        }

        /// <summary>Sends the activation messages through a subtree whose activeInHierarchy just changed.</summary>
        internal static void PropagateActivation(GameObject go, bool active)
        {
            PropagateActivation(go, active, true);
        }

        static void PropagateActivation(GameObject go, bool active, bool root)
        {
            if (go.m_Destroyed || go.m_IsAsset || go.m_Building) return;
            // Below the object that changed, an inactive child keeps its whole subtree as it was.
            if (!root && !go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.m_Destroyed) continue;
                if (active)
                {
                    if (go.activeInHierarchy) Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    StopCoroutines(mb, null, null, null);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (active != go.activeInHierarchy) break;
                PropagateActivation(child.gameObject, active, false);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    any = true;
                    CallMessage(mb, "Start");
                }
                if (!any) break;
            }
        }

        static void RunRender()
        {
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                if (!cam.enabled) continue;
                foreach (Component c in cam.gameObject.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && mb.isActiveAndEnabled)
                    {
                        CallMessage(mb, "OnPreRender");
                        CallMessage(mb, "OnPostRender");
                    }
                }
            }
        }
        #endregion

        #region Destroy
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new PendingDestroy { target = obj, dueTime = Time.time + delay });
        }

        static void RunDestroys()
        {
            foreach (PendingDestroy d in s_Destroys.ToArray())
            {
                if (d.dueTime > Time.time) continue;
                s_Destroys.Remove(d);
                if (!d.target.m_Destroyed) DestroyNow(d.target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                if (go.activeInHierarchy) PropagateActivation(go, false);
                DestroyTree(go);
                Transform parent = go.m_Transform.m_Parent;
                if ((object)parent != null) RemoveRef(parent.m_Children, go.m_Transform);
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not allowed.");
                    return;
                }
                DestroyComponent(c);
                RemoveRef(c.gameObject.m_Components, c);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
            go.m_Destroyed = true;
            RemoveRef(s_GameObjects, go);
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                Deactivate(mb);
                StopCoroutines(mb, null, null, null);
                if (mb.m_Awoken && !mb.gameObject.m_IsAsset) CallMessage(mb, "OnDestroy");
                RemoveRef(s_Behaviours, mb);
            }
            c.m_Destroyed = true;
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy || owner.gameObject.m_IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, co.m_Owner);
                more = false;
            }
            if (co.m_Stopped) return;
            if (!more)
            {
                co.m_Done = true;
                s_Coroutines.Remove(co);
                // Like Unity, a coroutine waiting on this one goes on at once.
                foreach (Coroutine waiter in s_Coroutines.ToArray())
                {
                    if (waiter.m_Wait == co && !waiter.m_Stopped && !waiter.m_Done && !waiter.m_Owner.m_Destroyed && waiter.m_Owner.gameObject.activeInHierarchy) Advance(waiter);
                }
                return;
            }
            object wait = co.m_Routine.Current;
            co.m_YieldFrame = Time.frameCount;
            IEnumerator nested = wait as IEnumerator;
            if (nested != null && !co.m_Owner.m_Destroyed && co.m_Owner.gameObject.activeInHierarchy)
            {
                wait = StartCoroutine(co.m_Owner, nested, null);
            }
            WaitForSeconds seconds = wait as WaitForSeconds;
            if (seconds != null) co.m_WaitUntil = Time.time + seconds.m_Seconds;
            co.m_Wait = wait;
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            object wait = co.m_Wait;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            Coroutine nested = wait as Coroutine;
            if (nested != null) return nested.m_Done;
            WWW www = wait as WWW;
            if (www != null) return www.isDone;
            AsyncOperation op = wait as AsyncOperation;
            if (op != null) return op.isDone;
            if (co.m_YieldFrame >= Time.frameCount) return false;
            if (wait is WaitForSeconds) return Time.time >= co.m_WaitUntil;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done || co.m_Stopped) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)
                {
                    Stop(co);
                    continue;
                }
                if (IsReady(co, endOfFrame)) Advance(co);
            }
        }

        static void Stop(Coroutine co)
        {
            co.m_Stopped = true;
            s_Coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName, IEnumerator routine, Coroutine coroutine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if ((object)co.m_Owner != owner) continue;
                if (methodName != null && co.m_MethodName != methodName) continue;
                if (routine != null && co.m_Routine != routine) continue;
                if (coroutine != null && co != coroutine) continue;
                Stop(co);
            }
        }
        #endregion

        #region Operations and levels
        /// <summary>Finishes an async operation at the end of a later frame (frames from now).</summary>
        internal static void AddOperation(AsyncOperation op, int frames)
        {
            op.m_DueFrame = Time.frameCount + frames;
            s_Operations.Add(op);
        }

        static void RunOperations()
        {
            foreach (AsyncOperation op in s_Operations.ToArray())
            {
                if (op.m_IsDone)
                {
                    s_Operations.Remove(op);
                }
                else if (Time.frameCount >= op.m_DueFrame)
                {
                    s_Operations.Remove(op);
                    op.Finish();
                }
                else
                {
                    op.m_Progress = 0.5f;
                }
            }
        }

        internal static int SceneIndex(string name)
        {
            for (int i = 0; i < s_Scenes.Count; i++)
            {
                if (s_Scenes[i].Key == name) return i;
            }
            return -1;
        }

        internal static int SceneCount { get { return s_Scenes.Count; } }

        /// <summary>Queues a level load; it happens at the end of the current frame (or of the next Step).</summary>
        internal static AsyncOperation QueueLevelLoad(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
            {
                Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            op.m_Progress = 0.9f;
            s_PendingLoad = new PendingLoad { index = index, operation = op };
            return op;
        }

        static void RunLevelLoad()
        {
            PendingLoad load = s_PendingLoad;
            if (load == null) return;
            s_PendingLoad = null;
            LoadLevelNow(load.index);
            load.operation.Finish();
        }

        /// <summary>Destroys the scene's roots (except DontDestroyOnLoad ones), builds the level, sends OnLevelWasLoaded.</summary>
        static void LoadLevelNow(int index)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            }
            s_Destroys.RemoveAll(d => d.target.m_Destroyed);
            Application.s_LoadedLevel = index;
            Application.s_LoadedLevelName = s_Scenes[index].Key;
            // As in Unity, the level's objects are all made (and their fields set) before any of them wakes.
            s_BuildingPrefab++;
            try
            {
                if (s_Scenes[index].Value != null) s_Scenes[index].Value();
            }
            finally
            {
                s_BuildingPrefab--;
            }
            List<GameObject> built = s_GameObjects.FindAll(g => g.m_Building && !g.m_Destroyed);
            foreach (GameObject g in built) g.m_Building = false;
            foreach (GameObject g in built)
            {
                Transform parent = g.m_Transform.m_Parent;
                bool root = (object)parent == null || !built.Exists(b => ReferenceEquals(b, parent.gameObject));
                if (root && g.activeInHierarchy) PropagateActivation(g, true);
            }
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.isActiveAndEnabled) CallMessage(mb, "OnLevelWasLoaded", index);
            }
        }
        #endregion
    }
}
