/*
 * Exposes a character reference as three value outputs: the spawned character, its record, and a
 * reference to that record. All three are resolved on every read through a CharacterGraphRef,
 * whose "character" port is registered first.
 */
using Garrato.RecordSystem;
using Unity.Mathematics;
using UnityEngine;
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using FlowCanvas;
using FlowCanvas.Nodes;
using Garrato.AI;
using Garrato.Nodes;
using UnityEngine.EventSystems;
using UnityEngine.AI;
using Garrato.UI;
using Sirenix.Utilities;
using RaltadexFlowNode = Garrato.Nodes.RaltadexFlowNode;

namespace Garrato.Questing.Nodes
{
    [Name("Get Character", 0)]
    [Category("Character")]
    [ExecutionPriority(1)]
    public class GetCharacterNode : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        AIPackageAsset createdPackage;

        FlowOutput output;

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");

            AddValueOutput("Character", "character", GetCharacter);

            AddValueOutput("Character Record", "record", GetCharacterRecord);

            // When no record resolves, a new RecordReference is returned instead of null, so this
            // port always yields an object.
            AddValueOutput("Character Record Reference", "recordreference", () => GetCharacterRecord()?.GetReference() ?? new RecordReference());
        }

        CharacterBase GetCharacter()
        {
            return character.GetCharacter(this);
        }

        CharacterRecord GetCharacterRecord()
        {
            return character.GetRecord(this);
        }
    }
}
