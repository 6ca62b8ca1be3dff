/*
 * Volume component declaring fog-style settings for a post-process effect: mode, global density,
 * start and end distances, and a color or gradient texture. It also sets the gradient range and
 * distance options. The class only declares parameters for volumes to blend and renders nothing
 * itself.
 */
namespace SCPE {
    using System;
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.Universal;

    [Serializable, VolumeComponentMenu("Garrato/Blind Effect")]
    public sealed class BlindEffect : VolumeComponent, IPostProcessComponent {
        public bool RequireDepthNormals() {
            return false;
        }

        public bool IsActive() {
            // Depends on the component's active flag alone, so a zero globalDensity still reports
            // active.
            return active;
        }

        public bool IsTileCompatible() {
            return false;
        }
            
        [Tooltip("Sets how the fog distance is calculated")]
        public FogModeParameter fogMode = new FogModeParameter{value = FogMode.Exponential};
        
        [Range(0, 1)]
        public ClampedFloatParameter globalDensity = new ClampedFloatParameter(0f, 0, 1);
        public FloatParameter fogStartDistance = new FloatParameter(0);
        public FloatParameter fogEndDistance = new FloatParameter(600);
        [ColorUsage(true, true)]
        public ColorParameter fogColor = new ColorParameter(new Color(0.76f, 0.94f, 1), false);
        public TextureParameter fogColorGradient = new TextureParameter(null);
        
        [Tooltip("Automatic mode uses the current camera's far clipping plane to set the max distance\n\nOtherwise, a fixed value may be used instead")]
        public FloatParameter gradientDistance = new FloatParameter(1000);
        public BoolParameter gradientUseFarClipPlane = new BoolParameter(true);
        
        [Header("Distance")]
        public BoolParameter distanceFog = new BoolParameter(true);
        [Range(0.001f, 1f)]
        public ClampedFloatParameter distanceDensity = new ClampedFloatParameter(1f, 0.001f, 1f);
        [Tooltip("Distance based on radial distance from viewer, rather than parrallel")]
        public BoolParameter useRadialDistance = new BoolParameter(true);
        
        /// <summary>
        /// Wraps the FogMode enum as a volume parameter, so it can be overridden and serialized
        /// like the other settings.
        /// </summary>
        [Serializable]
        public sealed class FogModeParameter : VolumeParameter<FogMode> { }
    }
}
