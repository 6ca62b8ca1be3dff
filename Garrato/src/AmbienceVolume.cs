/*
 * Blends a box-shaped region's ambient light and fog into the scene as the camera enters and
 * leaves it. On enable it registers callbacks with AmbienceManager, ranked by importance, for
 * whichever of the two effects is switched on. The manager calls these callbacks to pull settings
 * whose effectStrength is strength times fadeAmount. In play mode, Update moves fadeAmount toward
 * 1 while the camera is inside the oriented box tested by VolumeVisual, and toward 0 while it is
 * outside.
 */
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(VolumeVisual))]
    [RequireComponent(typeof(VolumeReferenceComponent))]
    [ExecuteAlways]
    public class AmbienceVolume : MonoBehaviour, VolumeVisual.IVolumeVisual
    {
        [Range(0, 10)]
        public float importance = 1;

        [Range(0, 1)]
        public float strength = 1;

        /// <summary>
        /// Fade units per second: at 2, a full fade from 0 to 1 takes 0.5 seconds.
        /// </summary>
        public float fadeSpeed = 2;

        public bool enableAmbientLighting = false;
        public Color ambientSkyColor = Color.white;
        public Color ambientEquatorColor = Color.white;
        public Color ambientGroundColor = Color.white;

        public bool enableFog = false;
        public Color fogColor = Color.white;
        public float fogDensity;
        public float fogStartDistance;
        public float fogEndDistance;

        /// <summary>
        /// Kept in 0..1 by the clamp in Update; scales the strength handed out by both callbacks.
        /// </summary>
        private float fadeAmount = 0;

        Color VolumeVisual.IVolumeVisual.VolumeColor => Color.gray;

        private void OnEnable()
        {
            // Importance and the two enable flags are read only here, so changing them while
            // enabled takes effect on the next enable.
            if (enableAmbientLighting)
            {
                AmbienceManager.Instance.RegisterAmbientLightingFunction(importance, UpdateAmbientLighting);
            }

            if (enableFog)
            {
                AmbienceManager.Instance.RegisterFogFunction(importance, UpdateFog);
            }

            // Starting fully faded in when the camera already sits inside skips the fade-in for
            // that case.
            if (CameraManager.CurrentCamera != null && VolumeVisual.PointInOABB(CameraManager.CurrentCamera.transform.position, this.transform))
            {
                fadeAmount = 1;
            }
        }

        private void OnDisable()
        {
            if (!AmbienceManager.IsQuittingOrReloading)
            {
                // Both callbacks are unregistered even if only one was registered; this is skipped
                // while quitting or reloading.
                AmbienceManager.Instance.UnregisterAmbientLightingFunction(UpdateAmbientLighting);
                AmbienceManager.Instance.UnregisterFogFunction(UpdateFog);
            }
        }

        private void Update()
        {
            // Outside play mode, fadeAmount stays where OnEnable left it.
            if (!Application.isPlaying)
            {
                return;
            }

            bool isWithinBounds = VolumeVisual.PointInOABB(CameraManager.CurrentCamera.transform.position, this.transform);

            if (!isWithinBounds && fadeAmount > 0)
            {
                fadeAmount -= fadeSpeed * Time.deltaTime;
            }
            if (isWithinBounds && fadeAmount < 1)
            {
                fadeAmount += fadeSpeed * Time.deltaTime;
            }

            fadeAmount = Mathf.Clamp(fadeAmount, 0, 1);
        }

        private AmbienceManager.AmbientLightingSettings UpdateAmbientLighting()
        {
            AmbienceManager.AmbientLightingSettings result = new AmbienceManager.AmbientLightingSettings();

            // A non-positive strength hands back new settings with no fields assigned.
            if (strength <= 0)
            {
                return result;
            }

            result.ambientSkyColor = ambientSkyColor;
            result.ambientEquatorColor = ambientEquatorColor;
            result.ambientGroundColor = ambientGroundColor;
            // Example: strength 0.5 halfway through a fade (fadeAmount 0.5) gives 0.25.
            result.effectStrength = strength * fadeAmount;
            return result;
        }

        private AmbienceManager.FogSettings UpdateFog()
        {
            AmbienceManager.FogSettings result = new AmbienceManager.FogSettings();
            
            if (strength <= 0)
            {
                return result;
            }

            result.fogColor = fogColor;
            result.fogStartDistance = fogStartDistance;
            result.fogEndDistance = fogEndDistance;
            result.effectStrength = strength * fadeAmount;

            return result;
        }
    }
}
