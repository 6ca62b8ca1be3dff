/*
 * Keeps a post-processing Volume's effects in line with the player's settings and the weather.
 * Start fetches each effect override from the volume's shared profile and registers for settings
 * changes. OnSettingsChange then switches effects on or off and copies quality values, while
 * Update feeds fog values from WeatherManager every frame. Because the shared profile is edited,
 * every volume using that profile sees these changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using HorizonBasedAmbientOcclusion.Universal;

using Garrato.Sky;

using SCPE;

namespace Garrato
{
    public class PostProcessVolumeQuality : MonoBehaviour
    {
        [System.Serializable]
        public class AmbientOcclusionPreset
        {
            public HBAO.Quality quality;
            public HBAO.Resolution resolution;
            public HBAO.Deinterleaving deinterleaving;
            public HBAO.BlurType blurType;
            public float radius;
            public float maxRadiusPixels;
            public bool colorBleed;
            public float intensity;
        }

        [Tooltip("Whether the color grading postprocess will have modified brightness for screen brightness")]
        public bool colorGradingIsBrightness;
        public float brightnessAddition = 0.2f;
        /// <summary>
        /// Indexed by the integer value of the graphics ambientOcclusion setting, so it needs one
        /// entry per setting value, in enum order.
        /// </summary>
        public List<AmbientOcclusionPreset> ambientPresets;

        private Volume volume;
        private Bloom bloom;
        private MotionBlur motionBlur;
        private Sunshafts sunshafts;
        private ColorAdjustments colorAdjustments;
        private DistantPixelize pixelize;
        private HBAO ambientOcclusion;
        private Fog fog;

        private void Start()
        {
            volume = GetComponent<Volume>();

            // TryGet leaves a field null when the profile lacks that effect, which is why each
            // later use of these fields checks for null first.
            volume.sharedProfile.TryGet(out ambientOcclusion);
            volume.sharedProfile.TryGet(out bloom);
            volume.sharedProfile.TryGet(out motionBlur);
            volume.sharedProfile.TryGet(out sunshafts);
            volume.sharedProfile.TryGet(out colorAdjustments);
            volume.sharedProfile.TryGet(out pixelize);
            volume.sharedProfile.TryGet(out fog);

            GarratoSettings.AddToSettingsChange(OnSettingsChange, true);
        }

        private void Update()
        {
            // Fog follows the current sky values each frame and is left alone when no
            // WeatherManager exists.
            if(fog != null && WeatherManager.instance != null)
            {
                fog.distanceDensity.Override(WeatherManager.instance.GetSkyFloat("fogDensity"));
                fog.maxFog.Override(WeatherManager.instance.GetSkyFloat("maxFogDensity"));
                fog.skyboxInfluence.Override(WeatherManager.instance.GetSkyFloat("skyInfluence"));

                fog.heightDensity.Override(WeatherManager.instance.GetSkyFloat("heightFogDensity"));
                fog.height.Override(WeatherManager.instance.GetSkyFloat("heightFogHeight"));

                fog.lightColor.Override(WeatherManager.instance.GetSkyColor("fogLightColor"));
                fog.lightIntensity.Override(WeatherManager.instance.GetSkyFloat("fogLightIntensity"));
            }
        }

        private void OnSettingsChange()
        {
            if(colorAdjustments != null && colorGradingIsBrightness)
            {
                // Example: a brightness setting of 0 with the default addition of 0.2 sets post
                // exposure to 0.2.
                float brightness = GarratoSettings.currentGameSettings.brightness + brightnessAddition;
                colorAdjustments.postExposure.Override(brightness);
            }

            if(pixelize != null)
            {
                pixelize.active = GarratoSettings.currentGameSettings.retroEffect != GameSettings.PixelizeEffect.None;
                if(pixelize.active)
                {
                    // Low uses the light preset, High the medium one, and any other non-None value
                    // the extreme one.
                    AdvancedGraphicsOptions.PixelizeEffect e = (GarratoSettings.currentGameSettings.retroEffect == GameSettings.PixelizeEffect.Low) ? GarratoSettings.advancedGraphicSettings.pixelizeLight :
                                                                (GarratoSettings.currentGameSettings.retroEffect == GameSettings.PixelizeEffect.High) ? GarratoSettings.advancedGraphicSettings.pixelizeMedium :
                                                                GarratoSettings.advancedGraphicSettings.pixelizeExtreme;

                    pixelize.closePixelSize.value = e.closePixelSize;
                    pixelize.farPixelSize.value = e.farPixelSize;
                    pixelize.distance.value = e.distance;
                    pixelize.distanceBlend.value = e.distanceBlend;
                }
            }

            GraphicSettings gs = GarratoSettings.currentGraphicsSettings;
            if (sunshafts != null)
            {
                sunshafts.active = gs.GetEnableSunShafts();
                // Quality maps to sunshaft resolution as Fancy to Low, Normal to Normal and Simple
                // to High; any other quality leaves the resolution unchanged.
                if(gs.sunShaftQuality == GraphicSettings.SunShaftsQuality.Fancy)
                {
                    sunshafts.resolution.Override(SunshaftsBase.SunShaftsResolution.Low);
                }
                if(gs.sunShaftQuality == GraphicSettings.SunShaftsQuality.Normal)
                {
                    sunshafts.resolution.Override(SunshaftsBase.SunShaftsResolution.Normal);
                }
                if (gs.sunShaftQuality == GraphicSettings.SunShaftsQuality.Simple)
                {
                    sunshafts.resolution.Override(SunshaftsBase.SunShaftsResolution.High);
                }
            }

            if(motionBlur != null)
            {
                motionBlur.active = gs.motionBlur;
            }

            if(bloom != null)
            {
                bloom.active = gs.bloom;
            }

            if(ambientOcclusion != null)
            {
                // HBAO is switched on or off first, and preset values are written only while it is
                // on, so turning it off keeps the last applied values.
                ambientOcclusion.EnableHBAO(gs.GetEnableAmbientOcclusion());
                if(gs.GetEnableAmbientOcclusion())
                {
                    // Example: a setting whose enum value is 2 reads ambientPresets[2].
                    int index = (int)gs.ambientOcclusion;
                    AmbientOcclusionPreset p = ambientPresets[index];
                    ambientOcclusion.intensity.Override(p.intensity);
                    ambientOcclusion.colorBleedingEnabled.Override(p.colorBleed);

                    ambientOcclusion.quality.Override(p.quality);
                    ambientOcclusion.resolution.Override(p.resolution);
                    ambientOcclusion.deinterleaving.Override(p.deinterleaving);
                    ambientOcclusion.blurType.Override(p.blurType);
                    ambientOcclusion.radius.Override(p.radius);
                    ambientOcclusion.maxRadiusPixels.Override(p.maxRadiusPixels);
                }
            }
        }
    }
}
