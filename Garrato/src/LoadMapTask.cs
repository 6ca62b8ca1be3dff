/*
 * Stream task that additively loads the scene named "map_" plus the map id. OnStart subscribes to
 * sceneLoaded, raises the map-change notice and starts the async load. OnSceneLoad restores the
 * map state, updates the current region and marks the load done, and OnUpdate then waits a few
 * frames before finishing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garrato
{
    public class LoadMapTask : StreamTask
    {
        private MapData map;
        private bool completedSceneLoad = false;
        /// <summary>
        /// Frames to wait after the scene has loaded. With 3, OnUpdate returns false three more
        /// times and then true.
        /// </summary>
        private int waitFrames = 3;
        public LoadMapTask(MapData map)
        {
            this.map = map;
        }

        public override int GetPriority()
        {
            return 1000;
        }

        public override int GetLoadingBarWeight()
        {
            return 1;
        }

        public override bool OnUpdate()
        {
            if (waitFrames > 0 && completedSceneLoad)
            {
                waitFrames--;
                return false;
            }
            return completedSceneLoad;
        }

        public override void OnStart()
        {
            // Removing the handler first means that running OnStart again never adds it twice.
            SceneManager.sceneLoaded -= OnSceneLoad;
            SceneManager.sceneLoaded += OnSceneLoad;
            GarratoGame.instance.TriggerOnMapChange();
            SceneManager.LoadSceneAsync("map_" + map.id, LoadSceneMode.Additive);
            WorldManager.instance.loadedMap = map;
        }

        public override void OnComplete(bool success)
        {
            SceneManager.sceneLoaded -= OnSceneLoad;
        }

        public void OnSceneLoad(Scene scene, LoadSceneMode mode)
        {
            GarratoGame.instance.worldData.LoadMapState(map);
            WorldManager.instance.regionManager.UpdateCurrentRegion();
            completedSceneLoad = true;
        }
    }
}
