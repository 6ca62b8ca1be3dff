/*
 * Flow node that changes the relationship between two configured factions in both directions. With
 * addRelationship set, the input is added to each side's current value; otherwise both sides are
 * overwritten with the input. Flow then continues through the output.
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
    public class ModifyInterfactionFactionRelationship : RaltadexFlowNode
    {
        [SerializeField] public Faction factionA;
        [SerializeField] public Faction factionB;
        public bool addRelationship;
        public bool showMessage = true;

        FlowOutput output;
        ValueInput<float> valueInput;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("input", Begin);
            output = AddFlowOutput("output");
            // Labelled 'New Value', but it is used as an amount to add when addRelationship is
            // set.
            valueInput = AddValueInput<float>("New Value");
            StartPortRows();
            AddPortRow(new PortRow(input, output, true));
            AddPortRow(valueInput);
        }

        void Begin(Flow f)
        {
            if (addRelationship)
            {
                // Each direction reads its own current value, so uneven relationships stay uneven:
                // A toward B at 10 and B toward A at 4, with input 3, become 13 and 7.
                factionA.SetInterfactionRelationship(factionB, factionA.GetInterFactionRelationship(factionB).relationship + valueInput.value);
                factionB.SetInterfactionRelationship(factionA, factionB.GetInterFactionRelationship(factionA).relationship + valueInput.value);
            }
            else
            {
                // Both directions get the same value, so any earlier difference between them is
                // lost.
                factionA.SetInterfactionRelationship(factionB, valueInput.value);
                factionB.SetInterfactionRelationship(factionA, valueInput.value);
            }
            output.Call(f);
        }
    }
}
