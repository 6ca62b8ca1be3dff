using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// One sound: an audio clip with its own volume and a pitch range that is rolled on every play.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Audio/Audio Clip")]
    public class RaltadexAudioClip : ScriptableObject
    {
        public AudioClip clip;

        [Range(0, 1)]
        public float volume = 1f;

        /// <summary>
        /// Each play picks a pitch between these two; equal values give a fixed pitch.
        /// </summary>
        public float minPitch = 1f;
        public float maxPitch = 1f;

        /// <summary>
        /// Length in seconds at normal pitch, 0 when the clip is missing.
        /// </summary>
        public float Length => clip != null ? clip.length : 0f;

        public float GetRandomPitch()
        {
            return minPitch == maxPitch ? minPitch : Random.Range(minPitch, maxPitch);
        }
    }
}
