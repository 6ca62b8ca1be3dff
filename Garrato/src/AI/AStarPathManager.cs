/*
 * Owns the A* pathfinding object for a loaded map. In play mode it builds a child "Pathfinder"
 * holding an AstarPath, and in Start it deserializes the map's stored navigation bytes into it and
 * hides graph gizmos; in edit mode any such child is destroyed. The scan methods create the child
 * if needed, apply AStarSettings, and run a full scan through AstarPath.active with isScanning
 * raised. They destroy the child afterwards. The navigation bytes live on the loaded map's
 * generated assets, reached through WorldManager.
 */
using Pathfinding;
using UnityEngine;

namespace Garrato.AI
{
    [ExecuteAlways]
    public class AStarPathManager : MonoBehaviour
    {
        /// <summary>
        /// Outside play mode, reads give null and writes are ignored. Inside play mode, any missing
        /// link in the WorldManager chain also gives null.
        /// </summary>
        private TextAsset MapNavigationData
        {
            get
            {
                if (!Application.isPlaying) return null;

                TextAsset data = WorldManager.instance?.loadedMap?.GeneratedMapAssets?.navigationData;

                return data;
            }
            set
            {
                if (!Application.isPlaying) return;

                if (WorldManager.instance?.loadedMap?.GeneratedMapAssets != null)
                {
                    WorldManager.instance.loadedMap.GeneratedMapAssets.navigationData = value;
                }
            }
        }
        /// <summary>
        /// True only while a scan call is running; the finally blocks reset it even when the scan
        /// throws.
        /// </summary>
        public bool isScanning { get; private set; }

        public NodeLinkPlacer linkAutoPlacer;

        [System.NonSerialized]
        public AstarPath graph;

        private void CreateAstarPath()
        {
            GameObject pathOBJ = new GameObject();
            pathOBJ.transform.parent = transform;
            pathOBJ.name = "Pathfinder";
            // DontSave keeps this runtime object out of saved scenes.
            pathOBJ.hideFlags = HideFlags.DontSave;
            // Adding AstarPath while the object is inactive delays its Awake until
            // SetActive(true). That way scanOnStartup and the logging setting are already set when
            // it initialises.
            pathOBJ.SetActive(false);

            graph = pathOBJ.AddComponent<AstarPath>();

            graph.colorSettings = new AstarColor();
            // Graphs come from stored data or an explicit scan, not from a startup scan.
            graph.scanOnStartup = false;
            graph.logPathResults = PathLog.None;

            pathOBJ.SetActive(true);
        }
        /// <summary>
        /// ExecuteAlways makes this run in edit mode as well, which is why both branches exist.
        /// </summary>
        private void OnEnable()
        {
            // in play mode, create a usable AstarPath for the game.
            if (Application.isPlaying)
            {
                // The child is created only when none exists, so enabling again does not add a
                // second one.
                if (this.GetComponentInChildren<AstarPath>() == null)
                    CreateAstarPath();
            }
            // in edit mode, destroy the usable AstarPath to keep the scene clean.
            else
            {
                if (gameObject.GetComponentInChildren<AstarPath>() != null)
                    DestroyImmediate(gameObject.GetComponentInChildren<AstarPath>().gameObject);
            }
        }

        private void Start()
        {
            if (!Application.isPlaying) return;

            // Loading must come before hiding gizmos, because deserialization replaces the graphs
            // whose drawGizmos flags are cleared.
            LoadState();
            HideGraphGizmos();
        }
        private void HideGraphGizmos()
        {
            // This runs only in the editor; in builds the graphs keep their own gizmo and logging
            // settings.
            if (Application.isEditor && graph != null && graph.data != null && graph.data.graphs != null)
            {
                if (AStarSettings.Instance != null)
                {
                    graph.logPathResults = AStarSettings.Instance.loggingMode;
                }

                foreach (NavGraph g in graph.data.graphs)
                {
                    g.drawGizmos = false;
                }
            }
        }
        public void LoadState()
        {
            // With no stored data, the link placer is not loaded either.
            if (MapNavigationData == null) return;

            // The link placer loads its state before the graphs are deserialized.
            if (linkAutoPlacer && linkAutoPlacer.isActiveAndEnabled)
            {
                linkAutoPlacer.LoadState();
            }
            LoadData(this);
        }
        public void SaveState()
        {

        }
        public void ApplySettings()
        {
            if (AStarSettings.Instance != null)
                AStarSettings.Instance.ApplyToGraph(this);
        }

        public void EnsureIsLoaded()
        {
            if (this.GetComponentInChildren<AstarPath>() == null)
                CreateAstarPath();

            bool isLoaded = AstarPath.active.graphs.Length != 0;
        }
        public void ScanAndSaveSync(AStarSettings settings)
        {
            // make sure we have an active AstarPath
            if (this.GetComponentInChildren<AstarPath>() == null)
                CreateAstarPath();

            // A null settings asset skips configuration, and the scan uses whatever graphs the
            // AstarPath already holds.
            if (settings)
                settings.ApplyToGraph(this);

            try
            {
                isScanning = true;

                // The scan goes through AstarPath.active, the globally active instance, rather
                // than the graph field.
                AstarPath.active.Scan();
            }
            catch (System.Exception e)
            {
                Debug.LogError("There was an error generating the graphs:\n" + e + "\n\nIf you think this is a bug, please contact me on forum.arongranberg.com (post a new thread)\n");
                throw e;
            }
            finally
            {
                isScanning = false;
            }

            // After the scan, the child pathfinding object is removed again.
            DestroyImmediate(gameObject.GetComponentInChildren<AstarPath>().gameObject);
        }
        public void ScanAndSaveAsync(AStarSettings settings)
        {
            // make sure we have an active AstarPath
            if (this.GetComponentInChildren<AstarPath>() == null)
                CreateAstarPath();

            if (settings)
                settings.ApplyToGraph(this);

            try
            {
                float lastYield = Time.realtimeSinceStartup;

                // The ScanAsync enumerator below is drained in a single loop, so the whole scan
                // finishes before the method returns, as in the synchronous version.
                isScanning = true;
                // Scan all graphs
                foreach (Progress progress in AstarPath.active.ScanAsync())
                {
                    if (Time.realtimeSinceStartup - lastYield > 0.2f)
                    {
                        lastYield = Time.realtimeSinceStartup;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("There was an error generating the graphs:\n" + e + "\n\nIf you think this is a bug, please contact me on forum.arongranberg.com (post a new thread)\n");
                throw e;
            }
            finally
            {
                isScanning = false;
            }

            DestroyImmediate(gameObject.GetComponentInChildren<AstarPath>().gameObject);
        }

        private string GetLengthMessage()
        {
            if (MapNavigationData == null)
            {
                return "No data saved";
            }
            return "Data Size: " + (MapNavigationData.bytes.Length / 1000) + " KB";
        }
        /// <summary>
        /// Works on pathManager's graph field but reads the bytes from this instance's map data.
        /// The child object is created first so that a graph exists.
        /// </summary>
        public void LoadData(AStarPathManager pathManager)
        {
            if (this.GetComponentInChildren<AstarPath>() == null)
                CreateAstarPath();

            if (MapNavigationData == null)
            {
                return;
            }

            // With no graph or no graph data, the bytes are not used, but the event below still
            // fires.
            if (pathManager.graph != null && pathManager.graph.data != null)
            {
                pathManager.graph.data.DeserializeGraphs(MapNavigationData.bytes);
            }

            // Lets every GraphModifier in the scene react to graphs loaded from cache.
            GraphModifier.TriggerEvent(GraphModifier.EventType.PostCacheLoad);
        }
    }
}
