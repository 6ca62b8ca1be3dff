/*
 * Turns a bed into a sleep spot that the interactor can use only when the bed's AI utility
 * interactable is not in use, the current time lies within sleepRange and the interactor owns the
 * bed. Sleeping runs a coroutine that fades to black, moves the world clock to one minute past the
 * end of sleepRange, fades back in, and then applies the well-rested status effect to the player.
 */
using System.Collections;
using Garrato.AI;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;

namespace Garrato
{
    public class PlayerSleepBed : MonoBehaviour, IInteractable
    {
        [Header("Bed")]
        public string bedName = "Bed";
        public string sleepName = "Sleep";

        public OwnedObject ownership;
        public SimpleUtilityInteractable AIInteractable;

        [Header("Sleeping")]
        public TimeRange sleepRange;
        public StatusEffectData wellRestedStatuEffect;
        public float wellRestedLevel;
        /// <summary>
        /// Duration of the well-rested effect in game hours; ChangeTime converts it to seconds.
        /// </summary>
        public float wellRestedHours;

        [Header("Sounds")] 
        public System.Collections.Generic.List<RaltadexAudioClip> startSounds;
        public System.Collections.Generic.List<RaltadexAudioClip> sleepSounds;

        /// <summary>
        /// Speeds must be above zero: ChangeTime waits 1/speed seconds for each fade, so a speed of
        /// 1 means one second.
        /// </summary>
        [Header("Delays")] public float blackFadeInSpeed = 1f;
        public float blackFadeWait = 3f;
        public float blackFadeOutSpeed = 1f;

        GameObject IInteractable.GameObject => gameObject;
        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            var data = new InteractionBaseData();
            data.enabled = true;
            data.name = bedName;
            return data;
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            InteractionData data = new InteractionData();

            // A missing AI interactable gives null, which is not true, so it does not block
            // sleeping; ownership must be assigned for the check to run.
            data.enabled = AIInteractable?.IsBeingUsed != true && sleepRange.Success() && ownership.IsOwnedBy(interactor);
            data.value = sleepName;
            data.onInteract += (CharacterBase inter) =>
            {
                // The coroutine runs on this component, so deactivating the bed's object stops the
                // sleep sequence partway.
                StartCoroutine(ChangeTime());
            };

            return data;
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return new InteractionData();
        }

        /// <summary>
        /// Falls back to a SimpleUtilityInteractable on this object or a parent when none is set.
        /// </summary>
        private void Awake()
        {
            if (AIInteractable == null)
                AIInteractable = GetComponentInParent<SimpleUtilityInteractable>();
        }

        private IEnumerator ChangeTime()
        {
            SoundManager.PlayAudioAtPoint(startSounds, transform.position, MixerGroup.sfx);
            GarratoGame.instance.gameUI.FadeInToBlack(blackFadeInSpeed);
            SoundManager.PlayAudioAtPoint(sleepSounds, transform.position, MixerGroup.sfx);

            // Covers the fade plus the hold, for example a speed of 1 and a wait of 3 give 4
            // seconds before the clock changes.
            yield return new WaitForSeconds(1 / blackFadeInSpeed + blackFadeWait);

            // The clock is set while the screen is black, so the jump is not seen.
            TimeManager.Instance.SetTime(sleepRange.TimeEnd + WorldTime.Minute);

            GarratoGame.instance.gameUI.FadeOutFromBlack(blackFadeOutSpeed);

            yield return new WaitForSeconds(1 / blackFadeOutSpeed);

            if (wellRestedStatuEffect != null)
            {
                // Converts hours of game time to seconds using the length of a world day in real
                // minutes, e.g. a 48-minute day and 8 hours gives 960.
                float time = TimeManager.Instance.minutesToOneWorldDay * 60f / WorldTime.HoursPerDay * wellRestedHours;
                // The effect goes to the player character whoever interacted, at wellRestedLevel
                // for the converted duration.
                PlayerCharacter.instance.ApplyEffect(new LeveledStatusEffect(wellRestedStatuEffect, wellRestedLevel, time));
            }
        }
    }
}
