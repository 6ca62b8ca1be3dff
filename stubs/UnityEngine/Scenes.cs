// Stand-in for Unity's scenes: SceneManager, Scene, LoadSceneMode, AsyncOperation, and the host's scene registry (UnityEngine.StandIn.Scenes).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;
        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : m_Progress;
        /// <summary>
        /// Priority is stored but never read: queued loads and unloads run in request order here,
        /// unlike Unity, which uses it to order asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            var c = m_Completed;
            m_Completed = null;
            c?.Invoke(this);
        }
    }

    // One scene's bookkeeping; the Scene struct is a handle to it.
    internal sealed class SceneData
    {
        public int handle;
        public string name = "";
        public string path = "";
        public int buildIndex = -1;
        public bool isLoaded;
        public bool isDontDestroyOnLoad;
        // The container of prefab assets: never loaded, its objects are never active in the hierarchy.
        public bool isAssets;
        public readonly List<Transform> roots = new List<Transform>();
    }

    internal static class SceneRegistry
    {
        internal sealed class Entry { public string name; public string path; public int buildIndex; public Action build; }
        sealed class Request { public Entry entry; public SceneData data; public LoadSceneMode mode; public AsyncOperation op; public int frame; public SceneData unload; }

        static readonly List<Entry> s_Entries = new List<Entry>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<Request> s_Pending = new List<Request>();
        static int s_NextHandle = 1;
        static SceneData s_Active, s_Loading, s_DontDestroy, s_Assets;
        // While > 0, new GameObjects go into the prefab asset container.
        internal static int s_CreatingAssets;

        public static SceneData AssetScene => s_Assets ?? (s_Assets = new SceneData { handle = s_NextHandle++, name = "Prefabs", isAssets = true });

        static SceneRegistry() { Reset(); }

        public static void Register(string name, int buildIndex, Action build, string path)
        {
            s_Entries.RemoveAll(e => e.name == name);
            s_Entries.Add(new Entry { name = name, buildIndex = buildIndex, build = build, path = path ?? ("Assets/Scenes/" + name + ".unity") });
        }
        public static void ClearEntries() => s_Entries.Clear();
        public static int BuildCount => s_Entries.Count == 0 ? 0 : s_Entries.Max(e => e.buildIndex) + 1;
        public static Entry EntryByName(string name) => s_Entries.FirstOrDefault(e => e.name == name || e.path == name || e.path == name + ".unity" || e.path.EndsWith("/" + name + ".unity"));
        public static Entry EntryByIndex(int index) => s_Entries.FirstOrDefault(e => e.buildIndex == index);

        public static SceneData Active => s_Active;
        public static IReadOnlyList<SceneData> Loaded => s_Loaded;

        public static void Reset()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroy = null;
            s_Loading = null;
            s_Active = NewScene("Untitled", -1, "");
            s_Active.isLoaded = true;
            s_Loaded.Add(s_Active);
        }

        static SceneData NewScene(string name, int buildIndex, string path) => new SceneData { handle = s_NextHandle++, name = name, buildIndex = buildIndex, path = path };

        public static SceneData CreateScene(string name)
        {
            var d = NewScene(name, -1, "");
            d.isLoaded = true;
            s_Loaded.Add(d);
            return d;
        }

        // --- root bookkeeping
        public static void AddNewRoot(GameObject go) => AddRoot(go, s_CreatingAssets > 0 ? AssetScene : s_Loading ?? s_Active);
        public static void AddRoot(GameObject go, SceneData scene)
        {
            if (scene == null) scene = s_Loading ?? s_Active;
            go.m_Scene = scene;
            if (!scene.roots.Contains(go.m_Transform)) scene.roots.Add(go.m_Transform);
        }
        public static void RemoveRoot(GameObject go) => go.m_Scene?.roots.Remove(go.m_Transform);
        public static List<Transform> RootList(GameObject go) => go.m_Scene?.roots;
        public static void MoveToScene(GameObject go, SceneData scene)
        {
            foreach (var d in go.Descendants(true)) d.m_Scene = scene;
        }
        public static void MoveRootToScene(GameObject go, SceneData scene)
        {
            if (go.m_Transform.m_Parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            RemoveRoot(go);
            AddRoot(go, scene);
            MoveToScene(go, scene);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.m_Transform.root.gameObject;
            if (s_DontDestroy == null)
            {
                s_DontDestroy = NewScene("DontDestroyOnLoad", -1, "");
                s_DontDestroy.isLoaded = true;
                s_DontDestroy.isDontDestroyOnLoad = true;
            }
            MoveRootToScene(root, s_DontDestroy);
        }

        // --- loading
        public static AsyncOperation RequestLoad(Entry entry, LoadSceneMode mode, bool async)
        {
            var data = NewScene(entry.name, entry.buildIndex, entry.path);
            var r = new Request { entry = entry, data = data, mode = mode, op = new AsyncOperation(), frame = Time.frameCount };
            if (!async) r.op.m_Progress = 0.9f;
            s_Pending.Add(r);
            return r.op;
        }

        public static AsyncOperation RequestUnload(SceneData scene)
        {
            var r = new Request { unload = scene, op = new AsyncOperation(), frame = Time.frameCount };
            s_Pending.Add(r);
            return r.op;
        }

        // Called at the start of each frame: performs the loads and unloads asked for in earlier frames, in order.
        public static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var r = s_Pending[0];
                if (r.unload != null)
                {
                    s_Pending.RemoveAt(0);
                    Unload(r.unload);
                    r.op.Complete();
                    continue;
                }
                if (r.op.m_Progress < 0.9f) { r.op.m_Progress = 0.9f; break; }
                if (!r.op.allowSceneActivation) break;
                s_Pending.RemoveAt(0);
                Load(r);
                r.op.Complete();
            }
        }

        static void Load(Request r)
        {
            if (r.mode == LoadSceneMode.Single)
                foreach (var s in s_Loaded.ToList()) Unload(s);
            var data = r.data;
            data.isLoaded = true;
            s_Loaded.Add(data);
            var prevActive = s_Active;
            if (r.mode == LoadSceneMode.Single || s_Active == null)
            {
                s_Active = data;
                Time.s_LevelLoad = Time.s_Time;
            }
            var prevLoading = s_Loading;
            s_Loading = data;
            Lifecycle.BeginDefer();
            try { r.entry.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_Loading = prevLoading;
                Lifecycle.EndDefer();
            }
            if (prevActive != s_Active) SceneManager.RaiseActiveSceneChanged(new Scene(prevActive), new Scene(s_Active));
            SceneManager.RaiseSceneLoaded(new Scene(data), r.mode);
        }

        static void Unload(SceneData s)
        {
            if (!s.isLoaded || s.isDontDestroyOnLoad || s.isAssets) return;
            foreach (var t in s.roots.ToList()) Object.DestroyImmediate(t.gameObject);
            s.isLoaded = false;
            s_Loaded.Remove(s);
            if (s_Active == s) s_Active = s_Loaded.FirstOrDefault();
            SceneManager.RaiseSceneUnloaded(new Scene(s));
        }

        public static bool SetActive(SceneData s)
        {
            if (s == null || !s.isLoaded || s.isDontDestroyOnLoad) return false;
            var prev = s_Active;
            s_Active = s;
            if (prev != s) SceneManager.RaiseActiveSceneChanged(new Scene(prev), new Scene(s));
            return true;
        }

        public static SceneData FindLoaded(Func<SceneData, bool> pred) => s_Loaded.FirstOrDefault(pred) ?? s_Pending.Where(p => p.data != null).Select(p => p.data).FirstOrDefault(pred);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public int handle => m_Data?.handle ?? 0;
        public string name { get => m_Data?.name; set { if (m_Data != null) m_Data.name = value; } }
        public string path => m_Data?.path ?? "";
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.isLoaded;
        public bool isDirty => false;
        /// <summary>
        /// A value set is dropped and the flag always reads false, unlike Unity, where the setter
        /// stores it.
        /// </summary>
        public bool isSubScene { get => false; set { } }
        public int rootCount => m_Data?.roots.Count ?? 0;
        public bool IsValid() => m_Data != null;
        /// <summary>
        /// An invalid scene gives an empty array here, where Unity throws an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects() => m_Data == null ? new GameObject[0] : m_Data.roots.Where(t => !t.m_Destroyed).Select(t => t.gameObject).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => ReferenceEquals(m_Data, other.m_Data);
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        internal static void RaiseSceneLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseSceneUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        internal static void RaiseActiveSceneChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

        /// <summary>
        /// Counts only scenes already loaded, so a scene still queued for loading is left out,
        /// unlike Unity's sceneCount, which also counts scenes being loaded.
        /// </summary>
        public static int sceneCount => SceneRegistry.Loaded.Count;
        public static int loadedSceneCount => SceneRegistry.Loaded.Count(s => s.isLoaded);
        public static int sceneCountInBuildSettings => SceneRegistry.BuildCount;

        public static Scene GetActiveScene() => new Scene(SceneRegistry.Active);
        public static bool SetActiveScene(Scene scene) => SceneRegistry.SetActive(scene.m_Data);
        public static Scene GetSceneAt(int index) => new Scene(SceneRegistry.Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(SceneRegistry.FindLoaded(s => s.name == name));
        public static Scene GetSceneByPath(string scenePath) => new Scene(SceneRegistry.FindLoaded(s => s.path == scenePath));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(SceneRegistry.FindLoaded(s => s.buildIndex == buildIndex));
        public static Scene CreateScene(string sceneName) => new Scene(SceneRegistry.CreateScene(sceneName));
        /// <summary>
        /// The parameters are ignored, so no local physics scene is made, unlike Unity.
        /// </summary>
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters) => CreateScene(sceneName);

        static SceneRegistry.Entry Entry(string name)
        {
            var e = SceneRegistry.EntryByName(name);
            if (e == null) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return e;
        }
        static SceneRegistry.Entry Entry(int index)
        {
            var e = SceneRegistry.EntryByIndex(index);
            if (e == null) Debug.LogError("Cannot load scene: Invalid scene with build index " + index);
            return e;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { var e = Entry(sceneName); if (e != null) SceneRegistry.RequestLoad(e, mode, false); }
        /// <summary>
        /// Only the load mode of the parameters is used; localPhysicsMode is ignored here, unlike
        /// Unity.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { var e = Entry(sceneName); return e == null ? default : Pending(SceneRegistry.RequestLoad(e, parameters.loadSceneMode, false), e); }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { var e = Entry(sceneBuildIndex); if (e != null) SceneRegistry.RequestLoad(e, mode, false); }
        public static Scene LoadScene(int sceneBuildIndex, LoadSceneParameters parameters) { var e = Entry(sceneBuildIndex); return e == null ? default : Pending(SceneRegistry.RequestLoad(e, parameters.loadSceneMode, false), e); }
        /// <summary>
        /// Looks the scene up by entry name, loaded scenes first and then queued ones, instead of
        /// returning the handle of the load just requested as Unity does; the operation argument is
        /// unused.
        /// </summary>
        static Scene Pending(AsyncOperation op, SceneRegistry.Entry e) => GetSceneByName(e.name);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var e = Entry(sceneName); return e == null ? null : SceneRegistry.RequestLoad(e, mode, true); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { var e = Entry(sceneBuildIndex); return e == null ? null : SceneRegistry.RequestLoad(e, mode, true); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneParameters parameters) => LoadSceneAsync(sceneBuildIndex, parameters.loadSceneMode);

        /// <summary>
        /// Even the only loaded scene is queued for unload here, whereas Unity declines to unload
        /// the last loaded scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) => scene.m_Data == null || !scene.isLoaded ? null : SceneRegistry.RequestUnload(scene.m_Data);
        /// <summary>
        /// The options are ignored in this stub, so UnloadAllEmbeddedSceneObjects has no effect,
        /// unlike Unity.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        /// <summary>
        /// Runs the pending queue in order rather than unloading this scene alone: earlier queued
        /// loads may run first, and an earlier load that stops the queue leaves this unload
        /// waiting, unlike Unity's synchronous UnloadScene.
        /// </summary>
        public static bool UnloadScene(Scene scene) { var op = UnloadSceneAsync(scene); if (op == null) return false; SceneRegistry.ProcessPending(); return true; }
        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.m_Data == null || !scene.isLoaded) { Debug.LogError("MoveGameObjectToScene: invalid object or scene"); return; }
            SceneRegistry.MoveRootToScene(go, scene.m_Data);
        }
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            // Only the roots move; the source scene stays loaded and empty, unlike Unity, which
            // also removes the source scene.
            foreach (var go in sourceScene.GetRootGameObjects()) SceneRegistry.MoveRootToScene(go, destinationScene.m_Data);
        }
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    public static class SceneUtility
    {
        /// <summary>
        /// Accepts a scene name as well as a path, since the lookup also matches entry names,
        /// unlike Unity, which expects a path.
        /// </summary>
        public static int GetBuildIndexByScenePath(string scenePath) => SceneRegistry.EntryByName(scenePath)?.buildIndex ?? -1;
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneRegistry.EntryByIndex(buildIndex)?.path ?? "";
    }
}

namespace UnityEngine.StandIn
{
    // Prefab assets for the host: objects kept out of every scene (never awake, never updated, not found by
    // FindObjectsOfType), to be handed to Instantiate, e.g. after Assets.Add("path", prefab) for Resources.Load.
    public static class Prefabs
    {
        public static GameObject Create(string name, params Type[] components)
        {
            SceneRegistry.s_CreatingAssets++;
            try { return new GameObject(name, components); }
            finally { SceneRegistry.s_CreatingAssets--; }
        }
        // Builds a prefab: objects made inside the action (children included) go into the prefab container.
        public static GameObject Build(string name, Action<GameObject> build)
        {
            SceneRegistry.s_CreatingAssets++;
            try { var go = new GameObject(name); build?.Invoke(go); return go; }
            finally { SceneRegistry.s_CreatingAssets--; }
        }
        // Moves an existing root object (and its children) out of its scene into the prefab container.
        public static GameObject MakePrefab(GameObject go)
        {
            var root = go.transform.root.gameObject;
            Lifecycle.ChangeActive(root, () => SceneRegistry.MoveRootToScene(root, SceneRegistry.AssetScene));
            return go;
        }
        public static bool IsPrefab(GameObject go) => go != null && go.m_Scene != null && go.m_Scene.isAssets;
    }

    // The host registers the game's scenes here: the build action creates the scene's objects when it loads.
    public static class Scenes
    {
        public static void Register(string name, int buildIndex, Action build) => SceneRegistry.Register(name, buildIndex, build, null);
        public static void Clear() => SceneRegistry.ClearEntries();
        public static void Register(string name, int buildIndex, string path, Action build) => SceneRegistry.Register(name, buildIndex, build, path);
        // Performs pending scene loads/unloads now, outside a frame (e.g. for the first scene at start-up).
        public static void ProcessPending() => SceneRegistry.ProcessPending();
    }
}
