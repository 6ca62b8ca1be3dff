/*
 * Plays a region's day and night ambient loops and ties their volume to time of day. On each
 * region change it stops the current loops and starts the new region's playlists. The stop is
 * instant when the map changed or a load screen is up, and a fade otherwise. Each frame Update
 * sets every day instance to the daytime curve and every night instance to the nighttime curve,
 * both read at the time from TimeManager. One instance is kept in a static field that is created
 * on demand.
 */
using System.Collections.Generic;
using UnityEngine;
using Garrato.Audio;
using DomainReloadHelper;

namespace Garrato.Sky
{
    [ScanClassForReload]
    public class AmbientAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites this, so the last manager to wake becomes the instance.
        /// </summary>
        [ClearOnReload]
        private static AmbientAudioManager instance;

        public float fadeInSpeed = 2f;
        public float fadeOutSpeed = 2f;

        /// <summary>
        /// Full volume from 0.3 to 0.7 and silent below 0.25 and above 0.75; with the default flat
        /// tangents, 0.275 sits midway on the ramp at about 0.5.
        /// </summary>
        [Header("Volume")]
        public AnimationCurve daytimeVolumeCurve = new AnimationCurve()
        {
            keys = new Keyframe[]
            {
                new Keyframe(0f, 0f),
                new Keyframe(0.25f, 0f),
                new Keyframe(0.3f, 1f),
                new Keyframe(0.7f, 1f),
                new Keyframe(0.75f, 0f),
                new Keyframe(1f, 0f)
            }
        };

        /// <summary>
        /// Mirrors the daytime curve, so at exactly 0.25 and 0.75 both curves are 0 and both sets
        /// are silent for a moment.
        /// </summary>
        public AnimationCurve nighttimeVolumeCurve = new AnimationCurve()
        {
            keys = new Keyframe[]
            {
                new Keyframe(0f, 1f),
                new Keyframe(0.2f, 1f),
                new Keyframe(0.25f, 0f),
                new Keyframe(0.75f, 0f),
                new Keyframe(0.8f, 1f),
                new Keyframe(1f, 1f),
            }
        };

        /// <summary>
        /// These lists are replaced rather than cleared on each region change.
        /// </summary>
        private List<RaltadexAudioInstance> ambientSourcesDay;
        private List<RaltadexAudioInstance> ambientSourcesNight;

        /// <summary>
        /// Set by the load screen events; while true, the next region change swaps ambience
        /// instantly.
        /// </summary>
        private bool loadScreenEnabled = false;

        public static AmbientAudioManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // AddComponent runs Awake at once, which also assigns instance and subscribes
                    // to the game events.
                    instance = new GameObject { name = "AtmosphereAudioManager" }.AddComponent<AmbientAudioManager>();
                }
                return instance;
            }
        }

        Region CurrentRegion
        {
            get
            {
                // Returns null when no world manager exists.
                if (WorldManager.instance != null)
                {
                    return WorldManager.instance.regionManager.currentRegion;
                }
                else
                {
                    return null;
                }
            }
        }

        private void Awake()
        {
            instance = this;

            ambientSourcesDay = new List<RaltadexAudioInstance>();
            ambientSourcesNight = new List<RaltadexAudioInstance>();

            // These are static events, so OnDestroy must unsubscribe or they would call back into
            // a destroyed component.
            GarratoGame.OnRegionChange += OnRegionChange;
            GarratoGame.OnLoadScreenEnable += OnLoadScreenEnable;
            GarratoGame.OnLoadScreenDisable += OnLoadScreenDisable;
        }

        private void OnDestroy()
        {
            GarratoGame.OnRegionChange -= OnRegionChange;
            GarratoGame.OnLoadScreenEnable -= OnLoadScreenEnable;
            GarratoGame.OnLoadScreenDisable -= OnLoadScreenDisable;
            // Stops every tracked loop immediately with no fade.
            foreach (RaltadexAudioInstance instance in ambientSourcesDay)
            {
                instance.Stop();
            }
            foreach (RaltadexAudioInstance instance in ambientSourcesNight)
            {
                instance.Stop();
            }
        }

        private void Update()
        {
            // Both volumes are computed once per frame and shared by every instance in the
            // matching list.
            float dayVolume = EvaluateDaytimeVolume();
            float nightVolume = EvaluateNighttimeVolume();

            foreach (RaltadexAudioInstance instance in ambientSourcesDay)
            {
                instance.SetVolume(dayVolume);
            }
            foreach (RaltadexAudioInstance instance in ambientSourcesNight)
            {
                instance.SetVolume(nightVolume);
            }
        }

        private void OnLoadScreenEnable()
        {
            loadScreenEnabled = true;
        }

        private void OnLoadScreenDisable()
        {
            loadScreenEnabled = false;
        }

        /// <summary>
        /// Stopping comes first so that the lists hold only the new region's instances afterwards.
        /// </summary>
        private void OnRegionChange(bool changedMap)
        {
            // Instantly stop the ambience when entering a different map region or the loadscreen is up.
            // Terrible quality, but should only be occur during big changes.
            if (loadScreenEnabled || changedMap)
            {
                StopRegionAtmosphere(true);
                PlayRegionAtmosphere(CurrentRegion, true);
            }
            else
            {
                StopRegionAtmosphere(false);
                PlayRegionAtmosphere(CurrentRegion, false);
            }
        }

        private void StopRegionAtmosphere(bool instant)
        {
            foreach (RaltadexAudioInstance instance in ambientSourcesDay)
            {
                if (instant) instance.Stop(); else instance.FadeOut(fadeOutSpeed);
            }
            foreach (RaltadexAudioInstance instance in ambientSourcesNight)
            {
                if (instant) instance.Stop(); else instance.FadeOut(fadeOutSpeed);
            }
            // New lists drop the fading instances, so Update stops setting their volume once they
            // begin fading out.
            ambientSourcesDay = new List<RaltadexAudioInstance>();
            ambientSourcesNight = new List<RaltadexAudioInstance>();
        }

        private void PlayRegionAtmosphere(Region region, bool instant)
        {
            // This local shadows the field: it is 1 when instant and 0 otherwise, and it is passed
            // as Play's first argument.
            float fadeInSpeed = instant ? 1 : 0;
            ambientSourcesDay = new List<RaltadexAudioInstance>();
            ambientSourcesNight = new List<RaltadexAudioInstance>();

            foreach (WeatherManager.WeatherAudioAsset audio in region.ambientPlaylistDay.Get())
            {
                // Entries without an asset are skipped.
                if (audio.asset == null) continue;

                // Entries flagged for interior lowpass go to the music mixer group instead of
                // ambient.
                RaltadexAudioInstance instance = audio.asset.Play(fadeInSpeed, audio.applyInteriorLowpass ? MixerGroup.music : MixerGroup.ambient, true);
                ambientSourcesDay.Add(instance);
            }

            foreach (WeatherManager.WeatherAudioAsset audio in region.ambientPlaylistNight.Get())
            {
                if (audio.asset == null) continue;

                RaltadexAudioInstance instance = audio.asset.Play(fadeInSpeed, audio.applyInteriorLowpass ? MixerGroup.music : MixerGroup.ambient, true);
                ambientSourcesNight.Add(instance);
            }
        }

        public float EvaluateDaytimeVolume(float multiplier = 1f)
        {
            // The curves' keys span 0 to 1, so this time value is read on that range.
            float time = TimeManager.Instance.GetTime();
            return multiplier * daytimeVolumeCurve.Evaluate(time);
        }

        public float EvaluateNighttimeVolume(float multiplier = 1f)
        {
            float time = TimeManager.Instance.GetTime();
            return multiplier * nighttimeVolumeCurve.Evaluate(time);
        }

        /// <summary>
        /// Uses 20 times log10 of the amplitude; for example, 0.5 gives about -6.02 dB and 1 gives
        /// 0. Zero maps to -144 dB because log10(0) is negative infinity.
        /// </summary>
        public static float LinearToDecibel(float linear)
        {
            float dB;

            if (linear != 0)
                dB = 20.0f * Mathf.Log10(linear);
            else
                dB = -144f;

            return dB;
        }
    }
}
