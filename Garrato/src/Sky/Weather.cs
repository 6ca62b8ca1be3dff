/*
 * Asset describing one weather. It holds a display name, category and icon, SkyTimeOfDay entries
 * paired with times, day and night ambient sounds, and battle and main songs. It also holds a
 * post-processing profile, a particle object, an element type and a wet flag.
 * CreateWeatherInstance wraps the asset in a new WeatherInstance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Garrato.ChemistryEngine;

namespace Garrato.Sky
{
    [CreateAssetMenu(menuName = "Garrato/World/Weather")]
    public class Weather : ParameterizedObject
    {
        [System.Serializable]
        public class TimeOfDayContainer
        {
            public SkyTimeOfDay sky;
            public float time;
        }

        public Parameter<string> friendlyName = new Parameter<string>();
        public Parameter<string> category = new Parameter<string>();
        public Parameter<Sprite> icon = new Parameter<Sprite>();
        public Parameter<List<TimeOfDayContainer>> times = new Parameter<List<TimeOfDayContainer>>();

        /// <summary>
        /// The SmartListParameter fields carry Odin's OdinSerialize attribute, so the Sirenix
        /// serializer handles them.
        /// </summary>
        [Sirenix.Serialization.OdinSerialize]
        public SmartListParameter<WeatherManager.WeatherAudioAsset> ambientSoundsDay = new SmartListParameter<WeatherManager.WeatherAudioAsset>();

        [Sirenix.Serialization.OdinSerialize]
        public SmartListParameter<WeatherManager.WeatherAudioAsset> ambientSoundsNight = new SmartListParameter<WeatherManager.WeatherAudioAsset>();

        [Sirenix.Serialization.OdinSerialize]
        public SmartListParameter<RaltadexAudioClip> battleSongs = new SmartListParameter<RaltadexAudioClip>();

        [Sirenix.Serialization.OdinSerialize]
        public SmartListParameter<RaltadexAudioClip> mainSongs = new SmartListParameter<RaltadexAudioClip>();

        public Parameter<VolumeProfile> postProcessProfile = new Parameter<VolumeProfile>();
        public Parameter<GameObject> particleObject = new Parameter<GameObject>();

        public Parameter<ElementType> elementType = new Parameter<ElementType>();
        public Parameter<bool> isWet = new Parameter<bool>();

        /// <summary>
        /// Each call creates a separate WeatherInstance over this same asset.
        /// </summary>
        public WeatherInstance CreateWeatherInstance()
        {
            return new WeatherInstance(this);
        }
    }
}
