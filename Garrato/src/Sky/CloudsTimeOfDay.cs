/*
 * Asset holding cloud values for one time of day: three colors and a tint strength, each wrapped
 * in a Parameter.
 */
using UnityEngine;

namespace Garrato.Sky
{
    [CreateAssetMenu(menuName = "Garrato/World/Clouds TimeOfDay")]
    public class CloudsTimeOfDay : ParameterizedObject
    {
        public Parameter<Color> cloudColor = new Parameter<Color>();
        public Parameter<Color> mainColor = new Parameter<Color>();
        public Parameter<Color> secondColor = new Parameter<Color>();

        public Parameter<float> tintStrength = new Parameter<float>();
    }
}
