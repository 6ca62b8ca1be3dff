/*
 * Turns trigger contacts into events. Colliders carrying IDamagable or IEffectable raise the
 * generic events. Character body parts are counted per character, so the character events fire
 * once when the first part enters and once when the last part leaves. Colliders that hold a
 * CharacterBase directly are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Garrato.Avatar;

namespace Garrato
{
    [Serializable]
    public class CharacterOverlap : MonoBehaviour, IIgnoreAvatarLayer
    {
        //Events

        //For damage and interaction (anything non characterbased)
        public event Action<IDamagable, IEffectable> OnOverlapGeneric;
        //For characters themselves, bodypart system
        public event Action<CharacterBodyPart> OnOverlapCharacter;
        public event Action<IDamagable,IEffectable> OnUnOverlapGeneric;
        public event Action<CharacterBodyPart> OnUnOverlapCharacter;


        //Counts for how many times an overlap trigger overlaps a character (IE multiple body parts)
        private Dictionary<CharacterBase, int> overlappedCharacters = new Dictionary<CharacterBase, int>();

        //Includes body parts of other characters
        private void OnTriggerEnter(Collider other)
        {
            //If its not a body part
            if(other.GetComponent<CharacterBase>() != null)
            {
                // Colliders with a CharacterBase component are skipped entirely; only separate
                // body-part colliders feed the per-character count.
                return;
            }

            IDamagable d = other.GetComponent<IDamagable>();
            IEffectable ie = other.GetComponent<IEffectable>();
            CharacterBodyPart cb = other.GetComponent<CharacterBodyPart>();

            if (cb == null)
            {
                // Either argument may be null; the event fires if at least one of the two
                // interfaces is present.
                if (d != null || ie != null)
                {
                    OnOverlapGeneric?.Invoke(d, ie);
                }
            }

            if (cb != null)
            {
                if (overlappedCharacters.ContainsKey(cb.Character) == false)
                {
                    overlappedCharacters[cb.Character] = 0;
                }

                // Example: two body parts entering raise the count to 2 but fire
                // OnOverlapCharacter only for the first.
                if (overlappedCharacters[cb.Character] == 0)
                {
                    OnOverlapCharacter?.Invoke(cb);
                }
                overlappedCharacters[cb.Character] += 1;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            //If its not a body part
            if (other.GetComponent<CharacterBase>() != null)
            {
                return;
            }

            IDamagable d = other.GetComponent<IDamagable>();
            IEffectable ie = other.GetComponent<IEffectable>();
            CharacterBodyPart cb = other.GetComponent<CharacterBodyPart>();

            if (cb == null)
            {
                if (d != null || ie != null)
                {
                    OnUnOverlapGeneric?.Invoke(d, ie);
                }
            }

            // Exits from characters never counted on enter are ignored, and the count is kept from
            // going below zero.
            if (cb != null && overlappedCharacters.ContainsKey(cb.Character))
            {
                if(overlappedCharacters[cb.Character] > 0)
                {
                    overlappedCharacters[cb.Character] -= 1;
                }

                // Continuing the example, the first exit leaves 1 and fires nothing; the second
                // brings it to 0 and fires OnUnOverlapCharacter. Entries stay in the dictionary at
                // 0.
                if (overlappedCharacters[cb.Character] == 0)
                {
                    OnUnOverlapCharacter?.Invoke(cb);
                }
            }
        }
    }
}
