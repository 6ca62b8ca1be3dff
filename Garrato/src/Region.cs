/*
 * A region asset that groups weather, audio, fog, ambient-light, post-processing and random-event
 * parameters. Its two methods pick a weather by a weighted random draw over the weathers list.
 * GetDifferentRandomWeather first drops the current weather from a copy of that list, so a change
 * of weather tends to yield another entry.
 */
using System.Collections.Generic;
using System.Linq;
using Garrato.Sky;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    [CreateAssetMenu( menuName = "Garrato/World/Region" )]
    public class Region : ParameterizedObject
    {
        [System.Serializable]
        public class WeatherContainer
        {
            public Weather weather;
            public int weight = 1;
        }
        
        
        [HeaderAttribute("Editor")]
        public int editorRegionWeather = 0;

        /// <summary>
        /// Only the first entry whose weather equals current is removed, so a duplicate entry can
        /// still return current. With one entry or none, it falls back to an ordinary draw over the
        /// full list.
        /// </summary>
        public Weather GetDifferentRandomWeather(Weather current)
        {
            if (this.weathers.Get().Count <= 1)
            {
                return GetRandomWeather();
            }
            
            // The copy lets RemoveAt leave the asset's own list untouched.
            List<WeatherContainer> container = new List<WeatherContainer>(this.weathers.Get());

            for (int i = 0; i < container.Count; i++)
            {
                if (container[i].weather == current)
                {
                    container.RemoveAt( i );
                    break;
                }
            }

            var sumWeights = container.Sum( w => w.weight );
            // Integer Random.Range excludes its max, so the draw lies in [0, sum). For example,
            // weights 1 and 3 give a sum of 4: a draw of 0 picks the first entry and draws of 1 to
            // 3 pick the second.
            var rndRange = Random.Range( 0, sumWeights );
            var currentContainerWeight = 0;
            
            for (var i = 0; i < container.Count; i++)
            {
                // Each entry owns the half-open band [running total, running total + weight), so
                // an entry with zero weight can never be chosen.
                if (rndRange >= currentContainerWeight && rndRange < container[i].weight + currentContainerWeight)
                {
                    return container[ i ].weather;
                }
                
                currentContainerWeight += container[i].weight;
            }

            // Reached when no band holds the draw, for example with an empty list or when every
            // weight is zero.
            return null;
        }

        /// <summary>
        /// The same weighted draw as above, over the whole list with nothing excluded.
        /// </summary>
        public Weather GetRandomWeather()
        {
            var container = this.weathers.Get();
            var sumWeights = container.Sum( w => w.weight );
            var rndRange = Random.Range( 0, sumWeights );
            var currentContainerWeight = 0;
            
            for (var i = 0; i < container.Count; i++)
            {
                if (rndRange >= currentContainerWeight && rndRange < container[i].weight + currentContainerWeight)
                {
                    return container[ i ].weather;
                }
                
                currentContainerWeight += container[i].weight;
            }

            return null;
        }

        public Parameter<bool> skybox = new Parameter<bool>();
        
        [HeaderAttribute("Weather")]

        public Parameter<List<WeatherContainer>> weathers = new Parameter< List<WeatherContainer> >();
        public Parameter<bool> instantParticleTransitionOnEnter= new Parameter<bool>();

        [HeaderAttribute("Audio")]
        public Parameter<List<RaltadexAudioClip>> mainSongs = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<RaltadexAudioClip>> battleSongs = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<WeatherManager.WeatherAudioAsset>> ambientPlaylistDay = new Parameter<List<WeatherManager.WeatherAudioAsset>>();
        public Parameter<List<WeatherManager.WeatherAudioAsset>> ambientPlaylistNight = new Parameter<List<WeatherManager.WeatherAudioAsset>>();
        public Parameter<GameObject> reverbPrefab = new Parameter<GameObject>();
        
        [HeaderAttribute("Fog")]
        public Parameter<bool> overrideFog = new Parameter<bool>();
        public Parameter<Color> fogColor = new Parameter<Color>();
        public Parameter<float> fogStartDistance = new Parameter<float>();
        public Parameter<float> fogEndDistance = new Parameter<float>();

        [HeaderAttribute("Ambient")]
        public Parameter<bool> overrideAmbientColor = new Parameter<bool>();
        public Parameter<Color> ambientColor = new Parameter<Color>();
        public Parameter<Color> ambientEquatorColor = new Parameter<Color>();
        public Parameter<Color> ambientGroundColor = new Parameter<Color>();
        
        public Parameter<VolumeProfile> postProcessingProfile = new Parameter<VolumeProfile>();

        [HeaderAttribute("Other")]
        public SmartListParameter<RandomEventContainer>randomEvents = new SmartListParameter<RandomEventContainer>();
        
        public int editorRegionTime = 1;
    }
}
