/*
 * Asset holding the sky, light, fog, wind and other weather values for one time of day, each in a
 * Parameter field. GetParameterByName finds a field by name through reflection and caches it.
 * Field names such as topColor, fogColor and starBrightness are the same strings GarratoSkybox
 * passes to WeatherManager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Sky
{
    [CreateAssetMenu(menuName = "Garrato/World/Sky TimeOfDay")]
    public class SkyTimeOfDay : ParameterizedObject
    {
        /// <summary>
        /// Outside the editor, a cached Parameter is returned without reflection. In the editor the
        /// field is read again on every call and the cache entry rewritten. The cast of a cached
        /// entry happens outside the try, so asking for a cached name with a different T throws
        /// instead of returning null.
        /// </summary>
        public T GetParameterByName<T>(string fieldName) where T : Parameter
        {
            if (!Application.isEditor && cachedFields.TryGetValue(fieldName, out Parameter parameter))
            {
                return (T)parameter;
            }

            // Any exception from the field lookup, the read or the cast is logged and returns
            // null.
            try
            {
                T value = (T)Garrato.Reflection.ReflectionCache.GetField(GetType(), fieldName).GetValue(this);
                cachedFields[fieldName] = value;
                return value;
            }
            catch
            {
                Debug.LogError("Could not get color field " + fieldName);
                return null;
            }
        }

        public Parameter<Color> sunColor = new Parameter<Color>();
        public Parameter<float> sunSize = new Parameter<float>();

        public Parameter<Color> sunLightColor = new Parameter<Color>();
        public Parameter<float> sunLightIntensityMultiplier = new Parameter<float>();

        public Parameter<Color> moonLightColor = new Parameter<Color>();

        public Parameter<Color> topColor = new Parameter<Color>();
        public Parameter<Color> horizonColor = new Parameter<Color>();
        public Parameter<Color> bottomColor = new Parameter<Color>();
        public Parameter<float> topColorExponent = new Parameter<float>();
        public Parameter<float> bottomColorExponent = new Parameter<float>();

        public Parameter<Color> ambientSkyColor = new Parameter<Color>();
        public Parameter<Color> ambientEquatorColor = new Parameter<Color>();
        public Parameter<Color> ambientGroundColor = new Parameter<Color>();
        public Parameter<float> ambientIntensity = new Parameter<float>();

        public Parameter<float> fogDensity = new Parameter<float>();
        /// <summary>
        /// Constructed with 1.0, while most fields here use the parameterless constructor.
        /// </summary>
        public Parameter<float> maxFogDensity = new Parameter<float>(1.0f);
        public Parameter<float> skyInfluence = new Parameter<float>();

        public Parameter<float> fogStartDistance = new Parameter<float>();
        public Parameter<float> fogEndDistance = new Parameter<float>();
        public Parameter<Color> fogColor = new Parameter<Color>();
        public Parameter<float> fogLightIntensity = new Parameter<float>();
        public Parameter<Color> fogLightColor = new Parameter<Color>();

        public Parameter<float> heightFogDensity = new Parameter<float>();
        public Parameter<float> heightFogHeight = new Parameter<float>();

        public Parameter<Color> cloudColor = new Parameter<Color>();

        public Parameter<float> terrainWetness = new Parameter<float>();
        public Parameter<Color> terrainWetColor = new Parameter<Color>();

        /// <summary>
        /// The three wind multipliers are likewise constructed with 1.
        /// </summary>
        public Parameter<float> windMultiplier = new Parameter<float>(1);
        public Parameter<float> windAmountMultiplier = new Parameter<float>(1);
        public Parameter<float> windWaveMultiplier = new Parameter<float>(1);

        public Parameter<float> temperature = new Parameter<float>();

        public Parameter<float> exposure = new Parameter<float>();
        public Parameter<float> starBrightness = new Parameter<float>();

        public Parameter<float> sunStreakBrightness = new Parameter<float>();
        public Parameter<Color> sunStreakColor = new Parameter<Color>();
        public Parameter<Color> characterScreenColor = new Parameter<Color>();

        /// <summary>
        /// Keyed by field name and filled only by GetParameterByName.
        /// </summary>
        private Dictionary<string, Parameter> cachedFields = new Dictionary<string, Parameter>();
    }
}
