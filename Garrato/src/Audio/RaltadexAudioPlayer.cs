using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Audio
{
    /// <summary>
    /// Plays a random clip from its list when the object starts, e.g. on spawned hit particles.
    /// Playing waits for Start, so a volume set right after Instantiate is used. The sound follows
    /// the object and a looping one stops with it.
    /// </summary>
    public class RaltadexAudioPlayer : MonoBehaviour
    {
        public List<RaltadexAudioClip> clips = new List<RaltadexAudioClip>();
        public MixerGroup mixerGroup = MixerGroup.sfx;
        [Range(0, 1)]
        public float volume = 1f;
        public bool loop;
        public bool followTransform = true;
        public bool playOnStart = true;
        public AudioSourceSettings settings;

        private PooledAudioSource source;

        private void Start()
        {
            if (playOnStart)
            {
                Play();
            }
        }

        public void Play()
        {
            Stop();
            if (followTransform)
            {
                source = SoundManager.PlayAudioAtTransform(clips, transform, Vector3.zero, mixerGroup, volume, loop, settings);
            }
            else
            {
                source = SoundManager.PlayAudioAtPoint(clips, transform.position, mixerGroup, volume, loop, settings);
            }
        }

        public void Stop()
        {
            SoundManager.StopPooledClip(source);
            source = null;
        }

        private void OnDestroy()
        {
            // One-shots finish on their own; only loops are cut when the object goes away.
            if (loop) Stop();
        }
    }
}
