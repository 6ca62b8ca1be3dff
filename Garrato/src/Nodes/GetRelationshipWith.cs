/*
 * Outputs the relationship value the target character computes toward the source, via
 * target.Relationships.CalculateRelationship(source), read on demand. Source defaults to the
 * player and target to the dialog NPC; only the Value output is registered here.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine.UIElements;

namespace Garrato.Nodes
{
    [Category("Character")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class GetRelationshipWith : RaltadexFlowNode
    {
        [FlowInfoBox("Source is the relationship owner (Usually Player), Target is who's relationship data is being changed (Usually an NPC)", HelpBoxMessageType.None)]
        public CharacterGraphRef sourceCharacter = new CharacterGraphRef(GlobalCharacterSelection.Player);

        /// <summary>
        /// Target owns the Relationships data queried below.
        /// </summary>
        public CharacterGraphRef targetCharacter = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);

        protected override void RegisterPorts()
        {
            AddValueOutput<float>("Value", "", GetRelationship);
        }

        float GetRelationship()
        {
            CharacterBase target = targetCharacter.GetCharacter(this);
            CharacterBase source = sourceCharacter.GetCharacter(this);
            if (target != null && source != null)
                return target.Relationships.CalculateRelationship(source);

            // Either character unresolved gives 0 instead of a computed relationship.
            return 0;
        }
    }
}
