/*
 * Flow node that removes a character's record from the world's master record table. If the record
 * is waiting to spawn, it is despawned first.
 */
using Garrato.Nodes;
using Garrato.RecordSystem;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Questing.Nodes
{
    [Category("Quest")]
    [Name("Delete Character")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    public class DeleteCharacterNode : SimpleRaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        protected override void RegisterAdditionalPorts()
        {
            character.RegisterRecordPort("character", this, "Character");
        }

        protected override void Execute()
        {

            // Because of the as cast, a record that is not an NPCRecord is treated like a missing
            // one: an error is logged and nothing is removed.
            NPCRecord rec = character.GetRecord(this) as NPCRecord;

            if (rec is null)
            {
                Debug.LogError("Cannot Despawn character record");
                return;
            }

            // Despawn runs only for records still waiting to spawn. The removal below happens in
            // every case.
            if (rec.WaitingToSpawn)
                rec.Despawn();

            WorldManager.instance.worldData.masterRecordTable.RemoveRecord(rec);

        }
    }
}
