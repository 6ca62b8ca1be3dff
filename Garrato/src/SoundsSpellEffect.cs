/*
 * Plays sound lists at the owner's transform in response to the spell's lifecycle hooks: sheath,
 * unsheath, cast, and hand aim start and stop. It also keeps two looping pooled sources that hand
 * off to each other. The idle loop starts on unsheath and on aim stop. The aim loop starts on aim
 * start, which also stops the idle loop. Aim stop stops the aim loop, and sheathing stops both.
 * Each playback is skipped when Owner is null, but the loop-stopping steps still run.
 */
using System.Collections.Generic;
using Garrato;
using UnityEngine;


namespace Garrato
{
    [System.Serializable]
    public class SoundsSpellEffect : SpellEffect
    {
        [SerializeField]
        protected List<RaltadexAudioClip> castSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> aimStartSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> aimStopSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> unsheathSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> sheathSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> idleLoopSounds;
        [SerializeField]
        protected List<RaltadexAudioClip> aimLoopSounds;
        
        /// <summary>
        /// Holds the handle returned by the looping play so a later hook can stop it. It is not
        /// reset to null after stopping.
        /// </summary>
        private PooledAudioSource aimLoopSource;
        private PooledAudioSource idleLoopSource;

        public override void OnSheath()
        {
            if (Owner != null)
                SoundManager.PlayAudioAtTransform(sheathSounds, Owner.transform);
            // Looping sources are stopped even without an owner, because they may have been
            // started while one existed.
            if(aimLoopSource != null)
                SoundManager.StopPooledClip(aimLoopSource);
            if(idleLoopSource != null)
                SoundManager.StopPooledClip(idleLoopSource);
        }

        public override void OnUnsheath()
        {
            if (Owner != null)
                SoundManager.PlayAudioAtTransform(unsheathSounds, Owner.transform);
            if (Owner != null)
                idleLoopSource = SoundManager.PlayAudioAtTransform(idleLoopSounds, Owner.transform, loop:true);
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            if (Owner != null)
                SoundManager.PlayAudioAtTransform(castSounds, Owner.transform);
        }

        public override void OnHandAimStart()
        {
            if (Owner != null)
            {
                SoundManager.PlayAudioAtTransform(aimStartSounds, Owner.transform);
                // The aim loop starts before the idle loop is stopped, so both briefly play
                // together.
                aimLoopSource = SoundManager.PlayAudioAtTransform(aimLoopSounds, Owner.transform, loop:true);
            }
            if(idleLoopSource != null)
                SoundManager.StopPooledClip(idleLoopSource);
        }

        /// <summary>
        /// Counterpart to OnHandAimStart, declared here rather than overridden. It swaps the loops
        /// back: it restarts the idle loop and stops the aim loop. Its two parameters are not read.
        /// </summary>
        public void OnHandAimStop(bool attackSuccess, bool isHardAttack)
        {
            if(Owner != null)
            {
                SoundManager.PlayAudioAtTransform(aimStopSounds, Owner.transform);
                idleLoopSource = SoundManager.PlayAudioAtTransform(idleLoopSounds, Owner.transform, loop:true);
            }
            if(aimLoopSource != null)
                SoundManager.StopPooledClip(aimLoopSource);
        }
    }
}
