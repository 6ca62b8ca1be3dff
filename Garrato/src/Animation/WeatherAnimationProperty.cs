/*
 * Drives an Animator bool from the weather. After each completed weather change, it sets the named
 * parameter to whether the new weather is in the list, inverted when setTrueIfContainsWeather is
 * off. The subscription lasts from OnEnable to OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using Garrato.Sky;
using UnityEngine;

namespace Garrato.Animation
{
    public class WeatherAnimationProperty : MonoBehaviour
    {
        public Animator animator;
        public List<Weather> weathers;
        public string propertyBoolName;

        public bool setTrueIfContainsWeather;

        private void OnEnable()
        {
            WeatherManager.instance.OnWeatherChangeComplete += OnWeatherChangeComplete;
        }

        private void OnDisable()
        {
            WeatherManager.instance.OnWeatherChangeComplete -= OnWeatherChangeComplete;
        }

        private void OnWeatherChangeComplete(WeatherInstance newWeatherInstance)
        {
            var value = weathers.Contains(newWeatherInstance.weatherData);

            if (!setTrueIfContainsWeather)
                value = !value;

            // Skipped when the animator lacks that parameter; for example, list [rain] with the
            // flag off and new weather rain sets false.
            if (animator.parameters.FirstOrDefault(n => n.name == propertyBoolName) is { } parameter)
            {
                animator.SetBool(propertyBoolName, value);
            }
        }
    }
}
