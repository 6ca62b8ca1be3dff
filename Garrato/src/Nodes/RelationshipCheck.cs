/*
 * Flow node whose Passes output tells whether the target character's relationship toward the
 * source, from target.Relationships.CalculateRelationship(source), compares against comparedValue
 * under compareMethod. Both characters get record ports, defaulting to the player as source and
 * the dialog NPC as target, and are resolved on each read.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UIElements;

namespace Garrato.Nodes
{
    [Category("Character")]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class RelationshipCheck : RaltadexFlowNode
    {
        [FlowInfoBox("Source is the relationship owner (Usually Player), Target is who's relationship data is being changed (Usually an NPC)", HelpBoxMessageType.None)]
        public CharacterGraphRef sourceCharacter = new CharacterGraphRef(GlobalCharacterSelection.Player);

        public CharacterGraphRef targetCharacter = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);

        public CompareMethod compareMethod;
        public BBParameter<float> comparedValue;

        protected override void RegisterPorts()
        {
            sourceCharacter.RegisterRecordPort("sourceCharacter", this, "Source Character");
            targetCharacter.RegisterRecordPort("targetCharacter", this, "Target Character");

            AddValueOutput<bool>("Passes", "", PassesCheck);
        }

        bool PassesCheck()
        {
            CharacterBase target = targetCharacter.GetCharacter(this);
            CharacterBase source = sourceCharacter.GetCharacter(this);
            // Either side unresolved fails the check.
            if (target == null || source == null)
                return false;

            // The tolerance here is fixed at 0.01, unlike the adjustable differenceThreshold in
            // the condition task.
            return OperationTools.Compare(target.Relationships.CalculateRelationship(source), comparedValue.value, compareMethod, 0.01f);
        }
    }
}
