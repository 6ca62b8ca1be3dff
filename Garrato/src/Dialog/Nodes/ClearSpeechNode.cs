/*
 * Dialogue node that clears the current speech by passing null to `SetSpeakValue`. It then
 * continues through its output if that output is wired, and otherwise ends the branch. Its single
 * port row is pinned to the top with labels and icons hidden.
 */
using UnityEngine;
using FlowCanvas;
using ParadoxNotion.Design;
using Garrato.Nodes;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [ContextDefinedInputs(typeof(Flow))]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class ClearSpeechNode : DialogFlowNode
    {
        FlowOutput output;

        protected override void RegisterPorts()
        {
            FlowInput input = AddFlowInput("In", In, "input");
            output = AddFlowOutput("Out", "output");

            PortRow r = new PortRow() { input = input, output = output };
            r.HideAllLabels();
            r.HideAllIcons();
            r.goToTop = true;

            StartPortRows();
            AddPortRow(r);
        }

        void In(Flow f)
        {
            Graph.SetSpeakValue(null);

            // Without a connected output, `TriggerBranchEnd` hands control back so the dialogue
            // does not stall.
            if(HasConnections(output))
            {
                output.Call(f);
            }
            else
            {
                Graph.TriggerBranchEnd();
            }
        }
    }
}
