/*
 * Stream task that saves a map's state, starts unloading the scene named "map_" plus its id, and
 * clears the world manager's loaded map at once. A sceneUnloaded handler marks the task done, and
 * OnComplete removes the handler.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    public class UnloadMapTask : StreamTask
    {
        private MapData map;
        private bool completed = false;

        public UnloadMapTask(MapData map)
        {
            this.map = map;
        }

        public override int GetPriority()
        {
            // Priority 1500, above LoadMapTask's 1000.
            return 1500;
        }

        public override bool OnUpdate()
        {
            return completed;
        }

        public override void OnStart()
        {
            SceneManager.sceneUnloaded += OnSceneUnload;
            GarratoGame.instance.worldData.SaveMapState(map);
            SceneManager.UnloadSceneAsync("map_" + map.id);
            WorldManager.instance.loadedMap = null;
        }

        public override void OnComplete(bool success)
        {
            SceneManager.sceneUnloaded -= OnSceneUnload;
        }

        /// <summary>
        /// Any scene unload sets the flag, because the scene argument is not compared.
        /// </summary>
        public void OnSceneUnload(Scene scene)
        {
            completed = true;
        }
    }
}
