/*
 * An interactable switch that flips its own on/off flag, plays the matching sound list, and
 * toggles every ISwitchable among its listed puzzle objects. The interaction system reads it
 * through IInteractable to get the name, the prompt text and the OnInteract callback. A switch
 * that is not a toggle offers no action once it is on, so it works only once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class PuzzleSwitch : MonoBehaviour, IInteractable
    {
        public bool isToggle = true;
        public List<PuzzleObject> objectsToSwitch;
        public string switchName = "Switch";
        public string toggleOnString = "Enable";
        public string toggleOffString = "Disable";
        public InteractionOutlineColor outlineColor = InteractionOutlineColor.white;
        public List<RaltadexAudioClip> onToggleOnSounds;
        public List<RaltadexAudioClip> onToggleOffSounds;

        /// <summary>
        /// Starts false. It chooses both the prompt text and which sound list plays.
        /// </summary>
        bool isEnabled;

        GameObject IInteractable.GameObject => gameObject;
        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            return new()
            {
                name = switchName,
                enabled = true,
                outlineColor = outlineColor
            };
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            // When the switch is on and not a toggle, an empty InteractionData is returned, so no
            // action is offered.
            if (isEnabled && !isToggle)
            {
                return new();
            }

            return new()
            {
                enabled = true,
                onInteract = OnInteract,
                value = isEnabled ? toggleOffString : toggleOnString
            };
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return new();
        }

        /// <summary>
        /// Flips the switch with no interactor, along the same path as a player interaction.
        /// </summary>
        private void Toggle()
        {
            OnInteract(null);
        }

        private void OnInteract(CharacterBase interactor)
        {
            isEnabled = !isEnabled;
            if (isEnabled)
            {
                SoundManager.PlayAudioAtPoint(onToggleOnSounds, transform.position, MixerGroup.sfx);
            }
            else
            {
                SoundManager.PlayAudioAtPoint(onToggleOffSounds, transform.position, MixerGroup.sfx);
            }

            // Targets are toggled rather than set, so each one flips relative to its own state and
            // is not synced to isEnabled. For example, a platform that is already moving stops
            // when the switch turns on. Objects that do not implement ISwitchable are skipped.
            foreach (PuzzleObject x in objectsToSwitch)
            {
                ISwitchable y = x as ISwitchable;
                if (y != null)
                {
                    y.Toggle();
                }
            }
        }
    }
}
