/*
 * Calls Initialize on every IInitializeUI component under this object, including inactive ones.
 * This happens right away in stage mode, or otherwise when the player loads. On disable,
 * Uninitialize is called on the same set that was found at initialization.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class InitializeManagerUI : MonoBehaviour
	{
        private IInitializeUI[] initialized;

        private void OnEnable()
        {
            if(GarratoMaster.Instance.stageMode) {
                Initialize();
            } else {
                GarratoGame.OnPlayerLoad += Initialize;
            }
        }

        private void OnDisable()
        {
            // During quit, neither unsubscribing nor uninitializing happens.
            if(WorldSingletonManager.IsQuitting){
                // Cannot set Gameobjects active/inactive during app quit... Ending play mode.
                return;
            }
            GarratoGame.OnPlayerLoad -= Initialize;
            if (initialized != null)
            {
                foreach (IInitializeUI item in initialized)
                {
                    item?.Uninitialize();
                }
            }
        }

		private void Initialize()
        {
            // Unsubscribing first makes the handler run once, so a later player load does not
            // initialize the children again.
            GarratoGame.OnPlayerLoad -= Initialize;
            initialized = GetComponentsInChildren<IInitializeUI>(true);
            foreach (IInitializeUI item in initialized)
            {
                item.Initialize();
            }
        }
	}
}
