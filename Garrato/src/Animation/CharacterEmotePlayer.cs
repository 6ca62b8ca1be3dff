/*
 * Plays a single clip as a looped overriding animation on the character's animator, and tracks
 * whether one is active so that a new emote first stops the old one.
 */
using System.Collections.Generic;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.Animation
{
    public class CharacterEmotePlayer : MonoBehaviour
    {

        public CharacterBase character;
        private bool playingEmote;
        public bool PlayingEmote => playingEmote;
        public void PlayEmote(AnimationClip clip)
        {
            if (playingEmote) StopEmote();
            playingEmote = true;
            AnimationClipSelection sel = new AnimationClipSelection()
            {
                clips = new List<AnimationClipSelection.RigbaseClip>()
                {
                    new AnimationClipSelection.RigbaseClip()
                    {
                       clip = clip,
                    }
                }
            };
            // Fades in over 0.1 seconds; StopEmote fades out over the same duration.
            character.animator.PlayLoopedOverridingAnimation(sel,0.1f, false);
        }
        public void StopEmote()
        {
            // Stopping when nothing is playing only clears the flag.
            if(playingEmote) character.animator.StopOverridingAnimation(0.1f);
            playingEmote = false;
        }
    }
}
