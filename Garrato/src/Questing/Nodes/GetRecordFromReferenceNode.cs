/*
 * Value nodes that turn a RecordReference input into the record it points to. One casts the record
 * to CharacterRecord and also exposes the spawned character; the other returns a base Record. A
 * null reference, or a null at any step of the null-conditional chain, gives null on the output.
 */
using Garrato.RecordSystem;
using ParadoxNotion;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine;
using Sirenix.Serialization;
using Garrato.Nodes;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    [Name("Get Character From Reference", 0)]
    [Category("Character")]
    [ExecutionPriority(1)]
    public class GetCharacterFromReferenceNode : RaltadexFlowNode
    {
        protected override void RegisterPorts()
        {
            var input = AddValueInput<RecordReference>("Reference");

            AddValueOutput<CharacterRecord>("Record", "record", () => input.value?.GetRecord<CharacterRecord>());

            // Each output resolves the reference again on every read instead of caching the
            // record.
            AddValueOutput<CharacterBase>("Spawned Character", "spawned", () => input.value?.GetRecord<CharacterRecord>()?.SpawnedCharacter);
        }
    }

    [Name("Get Record From Reference", 0)]
    [Category("Record")]
    [ExecutionPriority(1)]
    public class GetRecordFromReferenceNode : RaltadexFlowNode
    {
        protected override void RegisterPorts()
        {
            var input = AddValueInput<RecordReference>("Reference");

            AddValueOutput<RecordSystem.Record>("Record", "record", () => input.value?.GetRecord<RecordSystem.Record>());
        }
    }
}
