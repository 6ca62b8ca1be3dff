/*
 * A lightweight avatar owner for the selection screen. It wraps one CharacterData with looks
 * initialized from that data's race and a newly constructed equipped-slots object, which the
 * avatar screens read through ICharacterAvatarOwner.
 */
using Garrato.Avatar;
using Garrato.Item;
using Cinemachine;
using GPUInstancer;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato.UI
{
    public class SelectableCharacter : ICharacterAvatarOwner
    {
        CharacterData characterData;
        CharacterLooks characterLooks;
        CharacterEquippedSlots characterEquippedSlots;

        /// <summary>
        /// Each read builds a new BlackboardWrapper, so nothing stored on it persists between
        /// reads.
        /// </summary>
        public BlackboardWrapper Blackboard => new BlackboardWrapper();
        public CharacterData CharacterData => characterData;
        public CharacterLooks CharacterLooks => characterLooks;
        public CharacterEquippedSlots EquippedSlots => characterEquippedSlots;

        public SelectableCharacter(CharacterData data)
        {
            characterData = data;
            characterLooks = new CharacterLooks();
            characterLooks.Init(data.Race);
            characterEquippedSlots = new CharacterEquippedSlots();
        }
    }
}
