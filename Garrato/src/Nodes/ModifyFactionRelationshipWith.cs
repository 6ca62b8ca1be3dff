/*
 * Flow node that adds the 'By Value' input to a target character's relationship with a configured
 * faction. It can then send a reputation message describing the change. Flow always continues
 * through the output, even when the record or the faction is missing.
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
    public class ModifyFactionRelationshipWith : RaltadexFlowNode
    {
        [SerializeField] public CharacterGraphRef targetCharacter = new CharacterGraphRef();
        [SerializeField] public Faction faction;
        public bool showMessage = true;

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
            CharacterRecord record = targetCharacter.GetRecord(this);
            // Both the record and the faction must be present; otherwise nothing changes and no
            // message is sent.
            if (record != null && faction != null)
            {
                faction.AddRelationship(record, valueInput.value);
                if (showMessage)
                {
                    // succeeded requires a value above 0, so a change of 0 is reported as not
                    // succeeded. isCharacter is false and the faction is set, unlike the character
                    // variant of this message.
                    MessagingSystem.SendLegacyMessage(new ShowReputationCheckMessage()
                    {
                        succeeded = valueInput.value > 0f,
                        delta = valueInput.value,
                        isCharacter = false,
                        faction = faction
                    });
                }
            }
            output.Call(f);
        }
    }
}
