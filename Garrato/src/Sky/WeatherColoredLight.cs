/*
 * Tints every Light on this object and its children with the weather sky color named by
 * skyColorID, and reapplies it on each FixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Sky
{
    public class WeatherColoredLight : MonoBehaviour
    {
        public string skyColorID;
        private List<Light> lights;

        private void Start()
        {
            // Lights are gathered once here, so lights added later are not tinted.
            lights = new List<Light>(gameObject.GetComponentsInChildren<Light>());
        }

        private void FixedUpdate()
        {
            if (lights == null || WeatherManager.instance == null) return;

            foreach (Light light in lights)
            {
                light.color = WeatherManager.instance.GetSkyColor(skyColorID);
            }
        }
    }
}
