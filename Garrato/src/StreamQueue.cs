/*
 * Runs streaming work one task at a time. Tasks wait in a list, and when the current one finishes,
 * the highest-priority waiting task becomes current, starts and is updated in the same call. The
 * task types load or unload cell scenes and prefabs, or unload distant cell meshes. Each finishes
 * when its OnUpdate returns true, often after an async callback has set a completed flag. Priority
 * order is map unloading (2000), cell unloading (50), cell loading (10), the default (0) and
 * distant unloading (-50).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    public class StreamQueue
    {
        /// <summary>
        /// Waiting tasks, created on the first AddTask. The running task is held separately in
        /// currentTask.
        /// </summary>
        List<StreamTask> tasks;
        StreamTask currentTask;

        public bool quickMode = false;
        public System.Action onTaskListComplete;
        public System.Action onTaskListStart;
        public System.Action<float> onTaskListUpdate;

        /// <summary>
        /// Sums the weights of waiting tasks only, not the current one: two loads and one cell
        /// unload give 5+5+1 = 11. Before any task is added it returns 1; an emptied list returns
        /// 0.
        /// </summary>
        public int GetTotalLoadingBarWeight()
        {
            if (tasks == null)
            {
                return 1;
            }

            int weight = 0;
            for (var i = 0; i < tasks.Count; i++)
            {
                weight += tasks[i].GetLoadingBarWeight();
            }

            return weight;
        }

        public bool HasTasks()
        {
            // Counts the running task too, so this stays true while the last task is still
            // finishing.
            return (tasks != null && tasks.Count > 0) || (currentTask != null);
        }

        // Called by Streamer
        public void Update()
        {
            if (currentTask == null)
            {
                ChooseNextTask();
            }

            // When a task was just chosen, ChooseNextTask has already updated it through a nested
            // Update, so this call updates it a second time in the same frame. The OnUpdate
            // methods here guard their first-frame work with a flag.
            RunCurrentTask();
        }

        public void Destroy()
        {
            // Only the running task is told it failed; waiting tasks are not notified.
            if (currentTask != null)
                currentTask.OnComplete(false);
        }

        // Manage Tasks

        public void AddTask(StreamTask task)
        {
            if (tasks == null)
            {
                tasks = new List<StreamTask>();
            }
            tasks.Add(task);

            // Fires whenever the waiting list goes from empty to one task, even while another task
            // is still running.
            if (tasks.Count == 1 && onTaskListStart != null)
            {
                onTaskListStart();
            }
        }

        void RunCurrentTask()
        {
            if (currentTask == null)
                return;

            // Deal with the task
            bool finished = currentTask.OnUpdate();

            if (finished)
            {
                // Task is complete, start the next one
                currentTask.OnComplete(true);

                // onTaskListComplete fires only here, after a task completes with nothing waiting.
                // The list is non-null because every current task came from it.
                if (tasks.Count == 0)
                {
                    currentTask = null;

                    if (onTaskListComplete != null)
                        onTaskListComplete();
                }
                else
                {
                    // The next task is started and updated at once, so tasks that finish on their
                    // first update, such as distant unloads, chain through in one call, one
                    // recursion level deeper each time.
                    ChooseNextTask();
                }

            }
        }

        void ChooseNextTask()
        {
            if (tasks == null)
            {
                return;
            }

            if (tasks.Count == 0)
            {
                return;
            }

            // Choose the next highest priority task
            int maxPriority = tasks[0].GetPriority();
            int maxPriorityIndex = 0;

            // The strict comparison keeps the earliest added task among equal priorities:
            // priorities 10, 50, 50 pick index 1.
            for (var i = 1; i < tasks.Count; i++)
            {
                if (tasks[i].GetPriority() > maxPriority)
                {
                    maxPriority = tasks[i].GetPriority();
                    maxPriorityIndex = i;
                }
            }

            currentTask = tasks[maxPriorityIndex];
            tasks.RemoveAt(maxPriorityIndex);
            // OnStart runs once, before the task's first OnUpdate.
            currentTask.OnStart();

            // Recursively run again to deal with this new current task
            Update();
        }
    }

    public class StreamTask
    {
        public virtual int GetPriority()
        {
            return 0;
        }

        public virtual int GetLoadingBarWeight()
        {
            return 0;
        }

        /// <summary>
        /// Defaults to true; the queue itself never reads it.
        /// </summary>
        public virtual bool IsBlockingMapUpdates()
        {
            return true;
        }

        // Run always
        public virtual bool OnUpdate()
        {
            // The default finishes on its first update.
            return true;
        }

        // Run once
        public virtual void OnStart()
        {

        }

        public virtual void OnComplete(bool success)
        {

        }
    }

    public class UnloadCellTask : StreamTask
    {
        CellData cell;
        /// <summary>
        /// Set by the unload callbacks; OnUpdate reports it once the unload has started.
        /// </summary>
        bool completed = false;
        bool startedUnloading = false;
        bool isUnloadingMap;

        public UnloadCellTask(CellData cell, bool isUnloadingMap)
        {
            this.cell = cell;
            this.isUnloadingMap = isUnloadingMap;
        }

        public override int GetLoadingBarWeight()
        {
            return 1;
        }

        public override int GetPriority()
        {
            // Unloading for a map change outranks every other task type here. Ordinary cell
            // unloads still run before loads, which have priority 10.
            return isUnloadingMap ? 2000 : 50;
        }

        public override bool OnUpdate()
        {
            if (!startedUnloading)
            {
                // First frame

                // Save before unloading
                cell.map.SaveCellStateAsync(cell, SaveReason.Loading, (state) =>
                {
                    // Runs after the async save finishes. Prefab mode picks the unload path that
                    // matches how the cell was loaded.
                    if (cell.EnablePrefabMode())
                    {
                        UnloadPrefabCell();
                    }
                    else
                    {
                        UnloadSceneCell();
                    }
                });

                startedUnloading = true;

                // Returning false keeps the task current while the save and unload run
                // asynchronously.
                return false;
            }

            return completed;
        }

        void UnloadSceneCell()
        {
            // Fire off async unloading
            SceneManager.UnloadSceneAsync("cell_" + cell.id).completed += delegate (AsyncOperation o)
            {
                // Scene cells leave the loaded set before their unload events run, while prefab
                // cells run the events first.
                WorldManager.instance.RemoveCellFromLoaded(cell);

                if (cell.recordTable != null)
                {
                    // Run cell unload events
                    cell.recordTable.OnCellUnloadScene();
                }

                completed = true;
            };
        }

        void UnloadPrefabCell()
        {
            GameObject prefabToUnload = WorldManager.instance.GetCellPrefab(cell);

            // Prefabs are destroyed only in the two streaming modes handled here. In any mode, the
            // cell is still removed from the loaded set and marked completed.
            if (prefabToUnload != null)
            {
                // Note that it's not necessary to remove children objects because this does it recursively.
                if (cell.map.worldData.streamingMode == WorldData.WorldStreamingMode.singleSceneAdditive)
                {
                    GameObject.Destroy(prefabToUnload);
                }
                else if (cell.map.worldData.streamingMode == WorldData.WorldStreamingMode.resources)
                {
                    GameObject.Destroy(prefabToUnload);
                }
            }

            if (cell.recordTable != null)
            {
                // Run cell unload events
                cell.recordTable.OnCellUnloadScene();
            }

            WorldManager.instance.RemoveCellFromLoaded(cell);

            completed = true;
        }
    }

    public class LoadCellTask : StreamTask
    {
        CellData cell;
        bool completed = false;

        bool startedLoading = false;

        public LoadCellTask(CellData cell)
        {
            this.cell = cell;
        }

        public override int GetLoadingBarWeight()
        {
            // Weighs 5 against 1 for an unload, so loads take up most of the loading bar.
            return 5;
        }

        public override int GetPriority()
        {
            return 10;
        }

        public override bool OnUpdate()
        {
            if (!startedLoading)
            {
                // First frame, actually load the cell
                if (cell.EnablePrefabMode())
                {
                    LoadPrefabCell();
                }
                else
                {
                    LoadSceneCell();
                }
                // Set after the call, so the load starts only once even though OnUpdate runs
                // repeatedly until completion.
                startedLoading = true;
            }

            return completed;
        }

        void LoadSceneCell()
        {
            // Scene is already loaded, probably in editor mode
            Scene scene = SceneManager.GetSceneByName("cell_" + cell.id);
            // An already loaded scene completes at once, without loading cell state or registering
            // the cell.
            if (scene.isLoaded)
            {
                completed = true;
                return;
            }

            // Fire off async loading
            SceneManager.LoadSceneAsync("cell_" + cell.id, LoadSceneMode.Additive).completed += delegate (AsyncOperation o)
            {
                // Cells loaded before the initial set is done load their state as a game start;
                // later ones load it as ordinary loading.
                SaveReason reason = (!WorldStreamer.instance.LoadedInitialCells) ? SaveReason.StartGame : SaveReason.Loading;

                cell.map.LoadCellStateAsync(cell, reason, () =>
                {
                    // On this path, state is loaded first, then the cell is registered, then the
                    // record table's load events run. Only their callback completes the task.
                    WorldManager.instance.AddCellToLoaded(cell, null);

                    // Update record table manager
                    if (cell.recordTable != null)
                    {
                        cell.recordTable.OnCellLoadScene(reason, () =>
                        {
                            completed = true;
                        });
                    }
                    else
                    {
                        completed = true;
                    }
                });
            };
        }

        bool LoadPrefabCell()
        {
            // A cell already registered with a prefab completes at once.
            if (WorldManager.instance.cellPrefabs.ContainsKey(cell))
            {
                // Prefab is already loaded, probably in editor mode
                completed = true;
                return true;
            }

            // Load this prefab asynchronously
            if (cell.map.worldData.streamingMode == WorldData.WorldStreamingMode.singleSceneAdditive)
            {
                // Synchronous loading from asset reference
                GameObject cellPrefabClone = GameObject.Instantiate(this.cell.map.GeneratedMapAssets.GetCellPrefab(cell));
                // In this mode OnPrefabAssetLoaded runs during the first OnUpdate; in resources
                // mode it runs when the request completes.
                OnPrefabAssetLoaded(cellPrefabClone);
            }
            else if (cell.map.worldData.streamingMode == WorldData.WorldStreamingMode.resources)
            {
                // The prefab must sit in a Resources folder under this name.
                string path = "cellprefab_" + cell.id;

                var request = Resources.LoadAsync(path, typeof(GameObject));

                request.completed += (AsyncOperation op) =>
                {
                    GameObject cellPrefabClone = GameObject.Instantiate((GameObject)request.asset);
                    OnPrefabAssetLoaded(cellPrefabClone);
                };  
            }

            return false;
        }

        void OnPrefabAssetLoaded(GameObject root)
        {
            // Registers the scene saver for the instantiated root before the cell's state is
            // loaded.
            WorldManager.instance.AddSceneSaver(cell, root);

            if (cell.map.mapSettings.enableStaticPrefabCellsRuntime)
            {
                // Lazy inefficient batching
                StaticBatchingUtility.Combine(root);
            }

            // Update record table manager
            SaveReason reason = (!WorldStreamer.instance.LoadedInitialCells ? SaveReason.StartGame : SaveReason.Loading);

            // The cell is registered and its state loaded after the record table's load events run,
            // or directly when no record table exists.
            if (cell.recordTable != null)
            {
                cell.recordTable.OnCellLoadScene(reason, RegisterAndLoadState);
            }
            else
            {
                RegisterAndLoadState();
            }

            void RegisterAndLoadState()
            {
                WorldManager.instance.AddCellToLoaded(cell, root);

                cell.map.LoadCellStateAsync(cell, reason, () =>
                {
                    completed = true;
                });
            }
        }
    }

    public class UnloadDistantCellTask : StreamTask
    {
        CellData cell;

        public UnloadDistantCellTask(CellData cell)
        {
            this.cell = cell;
        }

        public override int GetPriority()
        {
            // Chosen only when no higher-priority task is waiting at the moment of choice. It
            // keeps the default weight of 0, so it adds nothing to the loading bar.
            return -50;
        }

        public override void OnStart()
        {
            // The work happens in OnStart, so the task completes during the same queue update. The
            // entry is removed even when its object is already null.
            if (WorldManager.instance.distantCellMeshes.ContainsKey(cell))
            {
                if (WorldManager.instance.distantCellMeshes[cell] != null)
                {
                    if (cell.map.mapSettings.poolDistantTerrains)
                    {
                        WorldManager.instance.distantCellMeshes[cell].SetActive(false);
                    }
                    else
                    {
                        GameObject.Destroy(WorldManager.instance.distantCellMeshes[cell]);
                    }
                }
                WorldManager.instance.RemoveDistantCell(cell);
            }
        }

        public override bool OnUpdate()
        {
            // Handled immediately
            return true;
        }
    }
}
