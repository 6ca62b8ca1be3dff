/*
 * Holds the saved data of a non-player character and rebuilds that character from a record:
 * RecordConstruct picks the character data, spawns the character at the record's position and then
 * loads this state into it.
 */
namespace Garrato
{
    using Garrato.RecordSystem;
    using UnityEngine;

    [System.Serializable]
    public class NPCState: CharacterBaseState
    {
        public Vector3 spawnPoint;

        public MerchantController.MerchantControllerState merchantState;

        public Garrato.AI.CharacterAIController.CharacterAIManagerState aiManagerState;

        public CharacterKillTimerController.KillTimerControllerState killTimerState;

        public WorldPosition despawnLocation;

        public WorldPosition preDespawnLocation;

        public override GameObject RecordConstruct(CharacterRecord record, SaveReason reason, CharacterData characterDataOverride = null)
        {
            // Either an override or stored parameter data is needed; otherwise no object is built.
            if (characterDataOverride == null && characterDataParameter == null)
            {
                return null;
            }

            // The override takes precedence over the stored parameter.
            var characterdata = characterDataOverride ? characterDataOverride : (CharacterData)ParameterizedObject.CreateInstanceFromState(characterDataParameter, null);

            if (characterdata == null)
            {
                return null;
            }

            var npc = NonPlayerCharacter.SpawnCharacter(record.transform.position, characterdata, this.instanceData, null, null);

            // The record is attached before LoadState runs.
            npc.Record = record;
            npc.LoadState(this, reason);
            return npc.gameObject;
        }
    }
}
