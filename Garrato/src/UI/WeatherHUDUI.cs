/*
 * Shows the current weather icon and a time-of-day icon. The weather icon changes only when
 * WeatherManager reports a finished weather change. The time icon is checked against four time
 * ranges every frame.
 */
using Garrato.Sky;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI {
	public class WeatherHUDUI : MonoBehaviour
	{
        public Image weatherImage;

        public Image timeImage;

        [Header("Time Icons")]
        public Sprite sunriseSprite;
        public Sprite daySprite;
        public Sprite sunsetSprite;
        public Sprite nightSprite;

        [Header("Time Ranges")]
        public TimeRangeAsset sunriseTime;
        public TimeRangeAsset dayTime;
        public TimeRangeAsset sunsetTime;
        public TimeRangeAsset nightTime;

        void Awake() {
            // Subscribing in Awake requires WeatherManager.instance to exist by then. OnDestroy
            // checks for null before unsubscribing.
            WeatherManager.instance.OnWeatherChangeComplete += OnWeatherChangeComplete;
        }

        void OnDestroy() {
            if (WeatherManager.instance != null) {
                WeatherManager.instance.OnWeatherChangeComplete -= OnWeatherChangeComplete;
            }
        }

        private void Update() {
            Sprite timeSprite = null;
            // The first matching range wins, in the order sunrise, day, sunset, night, so overlaps
            // go to the earlier range. When no range matches, the sprite is set to null.
            if (sunriseTime.timeRange.Success()) {
                timeSprite = sunriseSprite;
            } else if (dayTime.timeRange.Success()) {
                timeSprite = daySprite;
            } else if (sunsetTime.timeRange.Success()) {
                timeSprite = sunsetSprite;
            } else if (nightTime.timeRange.Success()) {
                timeSprite = nightSprite;
            }
            // The sprite is assigned only when it differs, so the image is not updated every
            // frame.
            if (timeImage.sprite != timeSprite) {
                timeImage.sprite = timeSprite;
            }
        }

        private void OnWeatherChangeComplete(WeatherInstance instance) {
            weatherImage.sprite = instance.weatherData.icon.Get();
        }
	}
}
