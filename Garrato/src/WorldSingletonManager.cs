/*
 * Tracks whether the application is quitting or the world is reloading, and runs reload callbacks
 * that were registered.
 */
using UnityEngine;

namespace Garrato
{
    [ScanClassForReloadAttribute]
    public class WorldSingletonManager
    {
        protected static bool isQuitting;
        protected static System.Action onDestroy;

        public static bool IsQuittingOrReloading => WorldManager.isReloading || isQuitting;

        public static bool IsQuitting => isQuitting;


        [ExecuteOnReloadAttribute]
        public static void ClearSingletons()
        {
            // Each registered callback runs once per reload and is then dropped, so callers must
            // register again after the reload.
            onDestroy?.Invoke();
            onDestroy = null;
            isQuitting = false;
        }

        public static void RegisterOnReload(System.Action onDestroy)
        {
            WorldSingletonManager.onDestroy += onDestroy;
        }

        /// <summary>
        /// Runs during subsystem registration, before the first scene loads. Removing the handler
        /// before adding it keeps one quit handler even when this method runs more than once.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void SubscribeToQuit()
        {
            Application.quitting -= OnApplicationQuit;
            Application.quitting += OnApplicationQuit;
        }

        private static void OnApplicationQuit()
        {
            isQuitting = true;
        }
    }
}
