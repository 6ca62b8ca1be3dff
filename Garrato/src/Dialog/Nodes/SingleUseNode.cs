/*
 * Flow node that sends flow down Single Use the first time it is entered in a dialog and down
 * Otherwise on later entries. It relies on the graph's record of entered nodes, using choice index
 * 0. An unconnected output ends the dialog branch.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Single Use (Dialog)"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class SingleUseNode : DialogFlowNode
    {
        private FlowOutput singleUseOutput;
        private FlowOutput otherwiseOutput;

        protected override void RegisterPorts()
        {
            var input = AddFlowInput("In", OnEnter, "input");
            singleUseOutput = AddFlowOutput("Single Use", "single");
            otherwiseOutput = AddFlowOutput("Otherwise", "otherwise");

            StartPortRows();
            PortRow row = new PortRow();
            row.input = input;
            row.HideAllLabels();
            row.goToTop = true;
            AddPortRow(row);

            row = new PortRow();
            row.output = singleUseOutput;
            AddPortRow(row);

            row = new PortRow();
            row.output = otherwiseOutput;
            AddPortRow(row);
        }

        private void OnEnter(Flow flow)
        {
            // Outside a dialog graph there is no entry record, so the error is logged and the
            // branch ends if a graph exists.
            if(Graph == null || Graph.EnteredDialogNodeList == null)
            {
                UnityEngine.Debug.LogError("'SingleUseNode' cannot be used outside of Dialog.");
                if (Graph != null)
                    Graph.TriggerBranchEnd();
                return;
            }

            // Read before recording, so the first entry sees false; recording it right after makes
            // every later entry see true.
            bool used = Graph.EnteredDialogNodeList.IsNodeChoiceEntered(this, 0);
            Graph.TriggerOnEnterNode(this, 0);

            if (used)
            {
                if (HasConnections(otherwiseOutput))
                {
                    otherwiseOutput.Call(flow);
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
            }
            else
            {
                if (HasConnections(singleUseOutput))
                {
                    singleUseOutput.Call(flow);
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
            }
        }
    }
}
