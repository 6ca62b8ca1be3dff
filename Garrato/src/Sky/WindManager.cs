/*
 * Drives global wind shader values from the sky's wind parameters. Shader property IDs are cached
 * and both phases reset on enable. Then, in play mode, each frame adds the sky multiplier times
 * frame time times the local multiplier to the speed and wave phases, and publishes them with an
 * amount value as global floats.
 */
using UnityEngine;

namespace Garrato.Sky {
    [ScanClassForReload]
    [ExecuteAlways]
    public class WindManager : MonoBehaviour {
        [ClearOnReload] public static WindManager instance;
        public float windSpeedMultiplier = 1.0f;
        public float windAmountMultiplier = 1.0f;
        public float windWaveMultiplier = 1.0f;

        public string windTimeProperty = "_GlobalWindSpeed";
        private int windTimePropertyID;
        public string windAmountProperty = "_GlobalWindAmount";
        private int windAmountPropertyID;
        public string windWaveProperty = "_GlobalWindWave";
        private int windWavePropertyID;

        private float windTime;
        private float windWave;

        #region MONOBEHAVIOUR
        private void OnEnable() {
            instance = this;
            windTimePropertyID = Shader.PropertyToID(windTimeProperty);
            windAmountPropertyID = Shader.PropertyToID(windAmountProperty);
            windWavePropertyID = Shader.PropertyToID(windWaveProperty);

            windTime = 0;
            windWave = 0;
        }

        private void OnDisable() {
        }

        private float editorLastTime = 0;

        void Update() {
            // The component also runs in edit mode, but no globals are written outside play mode.
            if (Application.isPlaying) {
                float windTimeStep = WeatherManager.instance.GetSkyFloat("windMultiplier") * Time.deltaTime * windSpeedMultiplier;
                // The phase accumulates rather than being set from speed, so a change in
                // multiplier changes the rate without a jump; for example, a product of 2 over 0.5
                // s adds 1.
                windTime += windTimeStep;
                Shader.SetGlobalFloat(windTimePropertyID, windTime);

                float windWaveStep = WeatherManager.instance.GetSkyFloat("windWaveMultiplier") * Time.deltaTime * windWaveMultiplier;
                windWave += windWaveStep;
                Shader.SetGlobalFloat(windWavePropertyID, windWave);

                Shader.SetGlobalFloat(windAmountPropertyID, WeatherManager.instance.GetSkyFloat("windAmountMultiplier") * windAmountMultiplier);
            }
        }
        #endregion MONOBEHAVIOUR
    }
}
