/*
 * Holds the player's character record. The Force methods inject data from character creation,
 * Spawn builds the live PlayerCharacter either from the cached state or from the stored asset, and
 * SaveRecord captures the live player or falls back to the cached state.
 */
using System;
using UnityEngine;
using Garrato.Utility;

namespace Garrato.RecordSystem
{
    /// <summary>
    /// Spawned only by explicit calls. Data comes from the creation screen or from the saved state.
    /// </summary>
    [Serializable]
    public class PlayerRecord : CharacterRecord
    {
        public PlayerCharacter Character
        {
            get { return (PlayerCharacter)runtimeCharacter; }
        }

        public UI.PlayerCreationSelection CreationData { get; private set; }

        /// <summary>
        /// Set only when a live player is saved.
        /// </summary>
        public CharacterRecordState LastPlayerRecordState { get; private set; }

        public void ForceCreationData(UI.PlayerCreationSelection data)
        {
            // InstancedCharacterData only builds its own copy while this field is null, so setting
            // it here replaces that copy until LoadRecord clears it.
            instancedCharacterData = data.characterData;
            characterInstanceData = data.instanceData;
            CreationData = data;
        }

        public void ForceCharacterData(CharacterData data)
        {
            instancedCharacterData = data;
        }

        public void ForceInstancedData(CharacterInstanceData instanceData)
        {
            characterInstanceData = instanceData;
        }

        public override bool EnableAutoSpawning()
        {
            return false;
        }

        /// <summary>
        /// Only a live player refreshes LastPlayerRecordState.
        /// </summary>
        public override RecordState SaveRecord()
        {
            var state = new CharacterRecordState();

            if (IsSpawned())
            {
                // The empty PlayerState is filled by the base SaveRecord through the live
                // character's SaveState.
                state.characterState = new PlayerState();
                SaveRecord(state);
                LastPlayerRecordState = state;
                return state;
            }
            else
            {
                // This stays null for a player that has never spawned.
                state.characterState = cachedState;
                return SaveRecord(state);
            }
        }

        public override void Spawn(SaveReason reason)
        {
            if (cachedState != null)
            {
                // Relinks the parent that saving strips before rebuilding from state.
                cachedState.characterDataParameter.parentObject = StoredCharacterData;
                // No data is passed in, so the character is rebuilt from the state alone, using
                // the parent relinked above.
                runtimeCharacter = cachedState.RecordConstruct(this, reason, null).GetComponent<PlayerCharacter>();
                runtimeCharacter.Record = this;
            }
            else
            {
                // With no cached state, a stored asset is required even when ForceCharacterData
                // has set instanced data.
                if (this.StoredCharacterData == null)
                    return;

                runtimeCharacter = PlayerCharacter.SpawnPlayer(this.transform.position, this.transform.rotation, transform.GetMapData(), this.InstancedCharacterData, this.characterInstanceData);
                runtimeCharacter.Record = this;
                runtimeCharacter.CreateState();
            }

            runtimeCharacter.transform.position = this.transform.position;
            runtimeCharacter.transform.rotation = this.transform.rotation;

            // An Empty label becomes Modified once the player spawns; any other label is kept.
            if (this.label == RecordLabel.Empty)
                this.label = RecordLabel.Modified;

            
            // Runs last because it sets FirstSpawn, copies the cached blackboard and hooks the
            // death handler, and all of these need runtimeCharacter.
            base.Spawn(reason);
        }
    }
}
