// Stand-in for EZ Camera Shake's CameraShaker (a visual effect, nothing is drawn): it keeps each shake until it has faded in and out.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        private readonly List<float> shakeEndTimes = new List<float>();

        /// <summary>The shakes still running.</summary>
        public int ActiveShakes => shakeEndTimes.Count;

        public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            shakeEndTimes.Add(Time.time + fadeInTime + fadeOutTime);
        }

        private void Update()
        {
            shakeEndTimes.RemoveAll(end => end <= Time.time);
        }
    }
}
