/*
 * Plays a character's voice lines. The enum overload looks up the character's voice list, rolls a
 * chance and, if the roll passes, hands the clip list to the list overload. That overload picks
 * one clip at random, plays it at the head and drives lipsync with it. voiceSource keeps the last
 * played source so a later call can stop it or check whether it has finished.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garrato
{
    public class CharacterVoice
    {
        private CharacterBase character;
        /// <summary>
        /// Attached to each new voice source in list order.
        /// </summary>
        public List<RaltadexAudioFilter> voiceFilters = new List<RaltadexAudioFilter>();

        private PooledAudioSource voiceSource;

        public CharacterVoice(CharacterBase character)
        {
            this.character = character;
        }

        public bool PlayVoice(CharacterVoices.CharacterVoice voice, bool overrideCurrent = true, float chance = -1f)
        {
            if (GarratoMasterData.Instance.disableCharacterVoices)
                return false;

            var voices = character.CharacterLooks.GetVoice();
            if (voices == null)
                return false;

            // A negative chance means "use the entry's probability", or 0 when the list has no
            // entry for this voice. Example: with probability 0.25, roughly a quarter of calls get
            // past the roll.
            if(chance < 0f)
            {
                chance = voices.GetVoice(voice)?.probability ?? 0.0f;
            }

            if(Random.Range(0f, 1f) > chance)
                return false;

            // With overrideCurrent false, a line that is still playing blocks the new one; with
            // true, the old source is stopped below before the new one plays.
            if (!overrideCurrent && (voiceSource != null && !voiceSource.complete))
                return false;

            var clips = voices.GetVoiceClips(voice);
            if (clips == null)
                return false;

            if (clips.Count == 0)
                return false;

            if (overrideCurrent)
                SoundManager.StopPooledClip(voiceSource);

            PlayVoice(clips);

            return true;
        }
        /// <summary>
        /// This overload is also public, so it repeats the disable and empty checks; called
        /// directly, it doesn't stop a voice that is already playing.
        /// </summary>
        public void PlayVoice(List<RaltadexAudioClip> voices)
        {
            if (GarratoMasterData.Instance.disableCharacterVoices)
                return;

            if (voices == null)
                return;

            if (voices.Count == 0)
                return;

            var voiceList = character.CharacterLooks.GetVoice();

            AudioSourceSettings voiceSourceSettings = null;

            if(voiceList != null && voiceList.customSettings)
            {
                voiceSourceSettings = voiceList.settings;
            }

            int i = Random.Range(0, voices.Count);
            Transform eye = character.GetEyeOrHeadBone();
            Vector3 offset = Vector3.zero;
            // Without an eye or head bone, the sound sits at the avatar root shifted by EyeOffset;
            // with a bone, the offset stays zero.
            if(eye == null)
            {
                eye = character.avatar.transform;
                offset = character.EyeOffset;
            }
            voiceSource = SoundManager.PlayAudioAtTransform(voices[i], eye, offset, MixerGroup.voice, settings: voiceSourceSettings);

            foreach(var f in voiceFilters)
            {
                f.AttachToAudioClip(voiceSource);
            }

            // Lipsync uses the same randomly chosen clip, index i.
            character.avatar.PlayLipsync(voices[i]);
        }
    }
}
