/*
 * Flow node that changes how a target character regards a source character by the 'By Value'
 * amount. By default the source is the player and the target is the dialog NPC. When both resolve,
 * the change is stored in the target's relationship data and a reputation message naming the
 * target can be sent. Flow always continues.
 */
using Garrato.RecordSystem;
using Garrato.UI;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
namespace Garrato.Nodes
{
    [Category("Character")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class ModifyRelationshipWith : RaltadexFlowNode
    {
        [FlowInfoBox("Source is the relationship owner (Usually Player), Target is who's relationship data is being changed (Usually an NPC)", UnityEngine.UIElements.HelpBoxMessageType.None)]
        public CharacterGraphRef sourceCharacter = new CharacterGraphRef(GlobalCharacterSelection.Player);
        public CharacterGraphRef targetCharacter = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);
        public bool showMessage = true;
        public bool applyToBoth = true;
        FlowOutput output;
        ValueInput<float> valueInput;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("input", Begin);
            output = AddFlowOutput("output");
            valueInput = AddValueInput<float>("By Value");
            StartPortRows();
            AddPortRow(new PortRow(input, output, true));
            AddPortRow(valueInput);
        }

        void Begin(Flow f)
        {
            CharacterBase targetCharacter = this.targetCharacter.GetCharacter(this);
            CharacterBase sourceCharacter = this.sourceCharacter.GetCharacter(this);
            // If either character is missing, nothing changes and no message is sent.
            if(targetCharacter != null && sourceCharacter != null)
            {
                // Only the target's relationship data changes, keyed by the source; the source's
                // own relationship data is not touched here.
                targetCharacter.Relationships.ModifyRelationshipWith(sourceCharacter, valueInput.value);
                if (showMessage)
                {
                    // succeeded is true only for values above 0, so 0 is shown as not succeeded.
                    // The message names the target character rather than a faction.
                    MessagingSystem.SendLegacyMessage(new ShowReputationCheckMessage()
                    {
                        succeeded = valueInput.value > 0f,
                        delta = valueInput.value,
                        characterName = targetCharacter.characterData.CharName
                    });
                }
            }
            output.Call(f);
        }
    }
}
