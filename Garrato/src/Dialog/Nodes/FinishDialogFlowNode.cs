/*
 * Dialogue node that either closes the dialogue or ends the branch to return to topics, chosen by
 * `closeDialog`. When `addExitNode` is set, it also exposes an "After Close" output that fires
 * after that action. The node's displayed name follows the same flag.
 */
using Garrato.Nodes;

using Sirenix.OdinInspector;

using ParadoxNotion.Design;

using UnityEngine;
using FlowCanvas;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [Name("Finish Dialog, Return to Topics")]
    [Color("ff7f7f")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class FinishDialogFlowNode : DialogFlowNode
    {
        FlowInput input;
        FlowOutput output;

        [SerializeField]
        bool closeDialog;

        [SerializeField]
        bool addExitNode;

        public override string name
        {
            get
            {
                if (closeDialog)
                {
                    return "CLOSE DIALOG";
                }
                else
                {
                    return "RETURN TO TOPICS";
                }
            }
        }

        protected override void RegisterPorts()
        {
            input = AddFlowInput("In", In);

            // `output` exists only when `addExitNode` is set, which is why `In` tests the flag
            // before touching the port.
            if(addExitNode)
            {
                output = AddFlowOutput("After Close");
            }
            else
            {
                output = null;
            }


            StartPortRows();
            AddPortRow(new PortRow(input, output, true, true, true));
        }

        void In(Flow f)
        {
            if(closeDialog)
            {
                Graph.CloseDialog();
            }
            else
            {
                Graph.TriggerBranchEnd();
            }

            // The after-close flow runs after `CloseDialog` or `TriggerBranchEnd` has already been
            // called.
            if(addExitNode && output.connections > 0)
            {
                output.Call(f);
            }
        }
    }
}
