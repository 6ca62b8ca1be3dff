using Drawing;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The game's wrapper around a scene light: it limits the light to the layers it is meant to
    /// light (light layer culling) and, while the light debugger is on, draws its range and colour
    /// in the game view.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class GarratoLight : MonoBehaviour
    {
        /// <summary>
        /// Sent when the light debugger is switched on or off; every GarratoLight follows it.
        /// </summary>
        public class SetLightDebugModeMessage
        {
            public bool IsEnabled;
        }

        /// <summary>
        /// Whether the light debugger is on. Lights created later start in this mode.
        /// </summary>
        public static bool EnableDebug = false;

        [Tooltip("Layers this light lights while light layer culling is on.")]
        [SerializeField]
        private LayerMask lightLayers = ~0;

        private Light lightComponent;
        private bool debugMode;
        private bool cullingEnabled = true;

        public Light Light
        {
            get
            {
                if (lightComponent == null)
                    lightComponent = GetComponent<Light>();
                return lightComponent;
            }
        }

        public LayerMask LightLayers => lightLayers;

        private void Awake()
        {
            debugMode = EnableDebug;
            MessagingSystem.AddLegacyListener<SetLightDebugModeMessage>(OnSetLightDebugMode);
        }

        private void OnEnable()
        {
            UpdateCullingMask(cullingEnabled);
        }

        private void OnDestroy()
        {
            MessagingSystem.RemoveLegacyListener<SetLightDebugModeMessage>(OnSetLightDebugMode);
        }

        private void OnSetLightDebugMode(SetLightDebugModeMessage message)
        {
            if (message != null)
                debugMode = message.IsEnabled;
        }

        /// <summary>
        /// With culling on the light only lights its own layers; with it off it lights everything.
        /// </summary>
        public void UpdateCullingMask(bool enableCulling)
        {
            cullingEnabled = enableCulling;
            if (Light != null)
                Light.cullingMask = enableCulling ? (int)lightLayers : ~0;
        }

        private void Update()
        {
            if (!debugMode || Light == null || !Light.enabled)
                return;

            Color color = Light.color;
            if (Light.type == LightType.Point || Light.type == LightType.Spot)
            {
                Draw.ingame.WireSphere(transform.position, Light.range, color);
            }
            Draw.ingame.Label2D(transform.position, name + " (" + Light.intensity.ToString("0.##") + ")", color);
        }
    }
}
