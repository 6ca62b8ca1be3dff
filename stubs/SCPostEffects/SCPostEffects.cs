// Stand-in for SC Post Effects (SCPE): the Sunshafts, DistantPixelize and Fog volume components. Settings only; the game holds its own SCPE classes (BlindEffect).
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SCPE
{
    public class SunshaftsBase
    {
        /// <summary>The value is the down-sampling divisor of the effect's render target.</summary>
        public enum SunShaftsResolution { High = 1, Normal = 2, Low = 3 }
        public enum BlendMode { Additive, Screen }
    }

    [Serializable]
    public sealed class SunShaftsResolutionParameter : VolumeParameter<SunshaftsBase.SunShaftsResolution>
    {
        public SunShaftsResolutionParameter(SunshaftsBase.SunShaftsResolution value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public sealed class SunshaftsBlendModeParameter : VolumeParameter<SunshaftsBase.BlendMode>
    {
        public SunshaftsBlendModeParameter(SunshaftsBase.BlendMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable, VolumeComponentMenu("SC Post Effects/Environment/Sun Shafts")]
    public sealed class Sunshafts : VolumeComponent, IPostProcessComponent
    {
        public SunShaftsResolutionParameter resolution = new SunShaftsResolutionParameter(SunshaftsBase.SunShaftsResolution.Normal);
        public SunshaftsBlendModeParameter blendMode = new SunshaftsBlendModeParameter(SunshaftsBase.BlendMode.Screen);
        public BoolParameter useCasterColor = new BoolParameter(true);
        public BoolParameter useCasterIntensity = new BoolParameter(false);
        public ClampedFloatParameter sunShaftIntensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter falloff = new ClampedFloatParameter(0.5f, 0.01f, 1f);
        public FloatParameter length = new FloatParameter(10f);
        public ColorParameter sunColor = new ColorParameter(new Color(1f, 1f, 1f));
        public ColorParameter sunThreshold = new ColorParameter(new Color(0.87f, 0.74f, 0.65f));

        public bool IsActive() => active && sunShaftIntensity.value > 0f;
        public bool IsTileCompatible() => false;
    }

    [Serializable, VolumeComponentMenu("SC Post Effects/Retro/Distant Pixelize")]
    public sealed class DistantPixelize : VolumeComponent, IPostProcessComponent
    {
        public FloatParameter closePixelSize = new FloatParameter(1f);
        public FloatParameter farPixelSize = new FloatParameter(4f);
        public FloatParameter distance = new FloatParameter(50f);
        public FloatParameter distanceBlend = new FloatParameter(10f);

        public bool IsActive() => active && (closePixelSize.value > 1f || farPixelSize.value > 1f);
        public bool IsTileCompatible() => false;
    }

    [Serializable, VolumeComponentMenu("SC Post Effects/Rendering/Fog")]
    public sealed class Fog : VolumeComponent, IPostProcessComponent
    {
        /// <summary>
        /// The SCPE Fog component also has a colour source, a fog mode and noise settings, which
        /// have no counterpart here.
        /// </summary>
        public FloatParameter distanceDensity = new FloatParameter(1f);
        public FloatParameter maxFog = new FloatParameter(1f);
        public FloatParameter skyboxInfluence = new FloatParameter(1f);
        public FloatParameter heightDensity = new FloatParameter(0f);
        public FloatParameter height = new FloatParameter(10f);
        public ColorParameter lightColor = new ColorParameter(Color.white);
        public FloatParameter lightIntensity = new FloatParameter(0f);

        public bool IsActive() => active && (distanceDensity.value > 0f || heightDensity.value > 0f);
        public bool IsTileCompatible() => false;
    }
}
