/*
 * Keeps the Griffin grass renderer in line with the game settings. In play mode, Awake subscribes
 * to settings changes, applies them at once and enables grass, and OnDestroy unsubscribes. Outside
 * play mode, Awake sets the grass distance multiplier to 1 and turns grass shadows off.
 */
using UnityEngine;
using Pinwheel.Griffin;
using Garrato;
using UnityEngine.Rendering;

namespace Garrato
{
    [ExecuteAlways]
    public class TerrainSettings : MonoBehaviour
    {
        public void UpdateGrassRenderingEditor()
        {
        }

        public void Test() {
            GRendering.GrassDistanceMultiplier = 1;
        }

        private void Awake()
        {
            if (Application.isPlaying)
            {
                GarratoSettings.AddToSettingsChange(OnSettingsChange);
                OnSettingsChange();
                GRendering.GrassEnabled = true;
            }
            else
            {
                UpdateGrassRenderingEditor();
                GRendering.GrassDistanceMultiplier = 1;
                GRendering.GrassShadowsDisabled = true;
            }
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                GarratoSettings.RemoveFromSettingsChange(OnSettingsChange);
            }
        }

        private void OnSettingsChange()
        {
            // The grass distance is the player's multiplier times the master data's multiplier.
            // For example, 0.5 and 2 give 1.
            GRendering.GrassDistanceMultiplier = GarratoSettings.currentGraphicsSettings.terrainGrassDistanceMultiplier * GarratoMasterData.Instance.terrainGrassDistanceMultiplier;
            GRendering.GrassShadowsDisabled = !GarratoSettings.currentGraphicsSettings.terrainGrassShadows;
        }
    }
}
