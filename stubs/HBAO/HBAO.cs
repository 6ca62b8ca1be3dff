// Stand-in for HBAO (Horizon Based Ambient Occlusion) for URP: the HBAO volume component and its settings. Settings only; nothing is rendered.
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace HorizonBasedAmbientOcclusion.Universal
{
    [Serializable, VolumeComponentMenu("Lighting/HBAO")]
    public class HBAO : VolumeComponent, IPostProcessComponent
    {
        public enum Mode { Normal, LitAO }
        public enum Quality { Lowest, Low, Medium, High, Highest }
        public enum Resolution { Full, Half }
        public enum Deinterleaving { Disabled, x4 }
        public enum BlurType { None, Narrow, Medium, Wide, ExtraWide }

        [Serializable] public sealed class ModeParameter : VolumeParameter<Mode> { public ModeParameter(Mode value, bool overrideState = false) : base(value, overrideState) { } }
        [Serializable] public sealed class QualityParameter : VolumeParameter<Quality> { public QualityParameter(Quality value, bool overrideState = false) : base(value, overrideState) { } }
        [Serializable] public sealed class ResolutionParameter : VolumeParameter<Resolution> { public ResolutionParameter(Resolution value, bool overrideState = false) : base(value, overrideState) { } }
        [Serializable] public sealed class DeinterleavingParameter : VolumeParameter<Deinterleaving> { public DeinterleavingParameter(Deinterleaving value, bool overrideState = false) : base(value, overrideState) { } }
        [Serializable] public sealed class BlurTypeParameter : VolumeParameter<BlurType> { public BlurTypeParameter(BlurType value, bool overrideState = false) : base(value, overrideState) { } }

        public ModeParameter mode = new ModeParameter(Mode.Normal);
        public QualityParameter quality = new QualityParameter(Quality.Medium);
        public DeinterleavingParameter deinterleaving = new DeinterleavingParameter(Deinterleaving.Disabled);
        public ResolutionParameter resolution = new ResolutionParameter(Resolution.Full);
        public ClampedFloatParameter radius = new ClampedFloatParameter(0.8f, 0f, 5f);
        public ClampedFloatParameter maxRadiusPixels = new ClampedFloatParameter(128f, 16f, 256f);
        public ClampedFloatParameter bias = new ClampedFloatParameter(0.05f, 0f, 0.5f);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 4f);
        public BoolParameter colorBleedingEnabled = new BoolParameter(false);
        public ClampedFloatParameter colorBleedSaturation = new ClampedFloatParameter(1f, 0f, 4f);
        public BlurTypeParameter blurType = new BlurTypeParameter(BlurType.Medium);
        public ClampedFloatParameter blurSharpness = new ClampedFloatParameter(8f, 0f, 16f);

        /// <summary>Turns the effect on or off by overriding it in the volume profile.</summary>
        public void EnableHBAO(bool enable)
        {
            active = enable;
            intensity.overrideState = enable;
        }

        public bool IsActive() => active && intensity.value > 0f;
        public bool IsTileCompatible() => false;
    }
}
