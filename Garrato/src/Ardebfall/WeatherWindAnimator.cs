/*
 * Drives an Animator float parameter every frame from the weather manager's wind multiplier, or
 * holds a fixed fallback when no weather manager instance exists.
 */
namespace Ardebfall {
    using UnityEngine;
    using Garrato.Sky;

    public class WeatherWindAnimator : MonoBehaviour {
        public Animator animator;
        public string floatParameterName = "wind";
        public float baseValue = 1f;
        public float affectingValue = 0.5f;
        public float noWindAmount = 0.5f;

        void Update() {
            if (WeatherManager.instance != null) {
                float windAmount = WeatherManager.instance.GetSkyFloat("windMultiplier");
                // Linear mapping: with the defaults, a wind of 2 gives 1 + 0.5 × 2 = 2.
                float value = baseValue + (affectingValue * windAmount);

                animator.SetFloat(floatParameterName, value);
            } else {
                animator.SetFloat(floatParameterName, noWindAmount);
            }
        }
    }
}
