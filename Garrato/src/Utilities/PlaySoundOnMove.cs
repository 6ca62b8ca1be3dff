/*
 * Starts a sound at this transform when enabled and mutes it until the object moves faster than
 * minimumVelocity. At that point FixedUpdate raises it to volume. OnDisable hands the source back
 * to SoundManager.
 */
using System.Collections.Generic;
using Garrato;
using UnityEngine;

namespace Garrato.Utilities
{
    public class PlaySoundOnMove : MonoBehaviour
    {
        public List<RaltadexAudioClip> clip;
        public bool xyPlane = true;
        public float minimumVelocity = 0.1F;
        public float volume = 0.1F;

        private Vector3 lastPosition;
        private PooledAudioSource audioSource;

        private void OnEnable()
        {
            audioSource = SoundManager.PlayAudioAtTransform(clip, this.transform, Vector3.zero, MixerGroup.sfx, 1, true);
            if (audioSource != null)
            {
                audioSource.audioSource.volume = 0;
            }
        }

        private void OnDisable()
        {
            SoundManager.StopPooledClip(audioSource);
        }

        void FixedUpdate()
        {
            if (audioSource == null || audioSource.audioSource == null) return;

            Vector3 diff      = lastPosition - this.transform.position;

            if (xyPlane)
            {
                // With xyPlane set, vertical movement is ignored, so only horizontal speed counts.
                diff.y = 0;
            }

            // Distance per physics step converted to units per second; for example, 0.004 units
            // over a 0.02 s step gives 0.2, which is above the 0.1 default.
            float speed = diff.magnitude / Time.fixedDeltaTime;
            bool  moving   = speed > minimumVelocity;

            audioSource.audioSource.volume = moving ? volume : 0;

            lastPosition = this.transform.position;
        }
    }
}
