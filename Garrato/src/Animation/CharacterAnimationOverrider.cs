/*
 * Hands a character to an overrider through StartOverride, which starts the looped override
 * animation (or calls onReady at once when there is none) and then places the character on the
 * spot, either instantly or by blending in the MoveTo coroutine. StopOverride cancels any blend
 * still running, stops the animation, places the character at the exit spot and only then releases
 * the override. moveRoutine is the one piece of shared state, so each component runs at most one
 * blend at a time.
 */
using System;
using System.Collections;
using Garrato.AI;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Puts a character under an overrider (a bench, a workstation...) while a looped animation
    /// plays: the character is moved onto the given spot, blending there over the enter duration,
    /// and is put back at the exit spot when the override stops.
    /// </summary>
    public class CharacterAnimationOverrider : MonoBehaviour
    {
        /// <summary>
        /// Fade used when starting the looped animation; stopping uses the caller's fadeDuration
        /// instead.
        /// </summary>
        [SerializeField] private float animationFade = 0.2f;

        private Coroutine moveRoutine;

        public void StartOverride(IOverrider overrider, AnimationClipSelection animation, CharacterBase character, float enterDuration, TeleportTransform teleportTransform, Action onReady)
        {
            if (character == null)
            {
                return;
            }
            character.EnableOverriding(overrider);
            if (animation != null && character.animator != null)
            {
                character.animator.PlayLoopedOverridingAnimation(animation, animationFade, true, onReady);
            }
            else
            {
                onReady?.Invoke();
            }

            // With no spot given the character stays where it stands, but the override and
            // animation still apply.
            if (teleportTransform == null)
            {
                return;
            }
            // Cancels the blend from an earlier start so two coroutines never write the same
            // transform.
            if (moveRoutine != null)
            {
                StopCoroutine(moveRoutine);
                moveRoutine = null;
            }
            // A zero or negative duration snaps at once, which also keeps MoveTo from dividing by
            // zero.
            if (enterDuration <= 0f)
            {
                Place(character, teleportTransform.position, teleportTransform.rotation);
            }
            else
            {
                moveRoutine = StartCoroutine(MoveTo(character, teleportTransform.position, teleportTransform.rotation, enterDuration));
            }
        }

        public void StopOverride(AnimationClipSelection animation, CharacterBase character, float fadeDuration, TeleportTransform exitTransform)
        {
            if (character == null)
            {
                return;
            }
            // A blend left running would keep moving the character after it has been put at the
            // exit.
            if (moveRoutine != null)
            {
                StopCoroutine(moveRoutine);
                moveRoutine = null;
            }
            if (character.animator != null)
            {
                if (animation != null)
                {
                    character.animator.StopOverridingAnimation(animation, fadeDuration);
                }
                else
                {
                    character.animator.StopOverridingAnimation(fadeDuration);
                }
            }
            if (exitTransform != null)
            {
                Place(character, exitTransform.position, exitTransform.rotation);
            }
            // Released last, after the character has been placed.
            character.DisableOverriding();
        }

        private static void Place(CharacterBase character, Vector3 position, Vector3 eulerRotation)
        {
            character.TeleportClose(position);
            character.SetRotation(eulerRotation);
        }

        /// <summary>
        /// Blends position and rotation from where the character stands to the spot.
        /// </summary>
        private IEnumerator MoveTo(CharacterBase character, Vector3 position, Vector3 eulerRotation, float duration)
        {
            Vector3 startPosition = character.transform.position;
            Quaternion startRotation = character.transform.rotation;
            Quaternion endRotation = Quaternion.Euler(eulerRotation);
            float time = 0f;
            // With duration 0.5 and frames of 0.2 s, t goes 0.4, 0.8, then 1.0 (1.2 clamped). The
            // loop also stops early when the character dies.
            while (time < duration && character != null && !character.Dead)
            {
                time += Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                character.transform.position = Vector3.Lerp(startPosition, position, t);
                character.transform.rotation = Quaternion.Slerp(startRotation, endRotation, t);
                yield return null;
            }
            // Snaps exactly onto the spot, even after an early stop because the character died.
            if (character != null)
            {
                Place(character, position, eulerRotation);
            }
            moveRoutine = null;
        }
    }
}
