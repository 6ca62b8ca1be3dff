/*
 * Sets up a character-creation session. Init makes a child instance of the template character
 * data, fresh looks for the template's race, empty equipped slots and a new creation state. It
 * then hands itself and that state to the creation UI layer and opens the layer. Through
 * ICharacterAvatarOwner, avatar code reads these same objects.
 */
using Garrato.Avatar;
using System;
using Garrato.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato
{
    public class CharacterCreatior : MonoBehaviour, ICharacterAvatarOwner
    {
        [SerializeField] private CharacterData templateCharacterData;
        [SerializeField] private Transform spawnPoint;

        private CharacterCreationState state;
        private CharacterData characterData;
        private CharacterLooks characterLooks;
        private CharacterEquippedSlots equippedSlots;

        public Transform SpawnPoint => spawnPoint;
        public CharacterCreationState State => state;
        /// <summary>
        /// Each access returns a new, separate wrapper.
        /// </summary>
        BlackboardWrapper ICharacterAvatarOwner.Blackboard => new BlackboardWrapper();
        CharacterData ICharacterAvatarOwner.CharacterData => characterData;
        CharacterLooks ICharacterAvatarOwner.CharacterLooks => characterLooks;
        CharacterEquippedSlots ICharacterAvatarOwner.EquippedSlots => equippedSlots;

        public void Init(bool enableRandomMorphs)
        {
            characterData = (CharacterData)ParameterizedObject.CreateChildInstance(templateCharacterData);

            characterLooks = new CharacterLooks();
            characterLooks.Init(templateCharacterData.Race);

            equippedSlots = new CharacterEquippedSlots();

            state = new CharacterCreationState();

            // Passing true lets the search find the layer even when its object is inactive.
            var characterCreateUILayer = FindObjectOfType<CharacterCreateUILayer>(true);
            // The layer writes its morphs into the state before GenerateRandomState runs, and is
            // given the finished state only afterwards.
            characterCreateUILayer.InitializeMorphsToState(state);
            state.GenerateRandomState(enableRandomMorphs);
            characterCreateUILayer.Init(this, state);
            characterCreateUILayer.Manager.OpenLayer(characterCreateUILayer);
        }
    }
}
