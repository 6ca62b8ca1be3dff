/*
 * Flow node that opens the training menu for the NPC running the graph, using that NPC's training
 * stats. When the menu closes, flow goes to On Trained if the callback reports a sale, otherwise
 * to OnCancel. If the chosen output is unconnected, the branch ends instead.
 */
using Garrato.Avatar;
using Garrato.Nodes;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Train Menu"), Color("ff7f7f"), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class OpenTrainUINode : DialogFlowNode
    {
        private FlowInput input;
        private FlowOutput onTrained;
        private FlowOutput onCancel;

        protected override void RegisterPorts()
        {
            input = AddFlowInput("In", In);
            onTrained = AddFlowOutput("On Trained");
            onCancel = AddFlowOutput("OnCancel");

            StartPortRows();
            AddPortRow(new PortRow(input, null, true, true, true));
            AddPortRow(null, onTrained);
            AddPortRow(null, onCancel);
        }

        private void In(Flow f)
        {
            NonPlayerCharacter character = Graph.agent as NonPlayerCharacter;

            // A non-NPC agent cannot train; the error is logged and flow takes the cancel output
            // at once, connected or not.
            if (character == null)
            {
                Debug.LogError("Cannot open merchant menu for non NPC");
                onCancel.Call(f);
                return;
            }

            // The entering flow is captured in the close callback so the later output call
            // continues it.
            PlayerCharacter.instance.OpenTrainMenu(character, character.characterData.trainingStats.Get(), (bool sold) => OnMenuClose(sold, f));
        }


        /// <summary>
        /// Both outcomes share one rule: a connected output continues the stored flow, and an
        /// unconnected one ends the dialog branch.
        /// </summary>
        private void OnMenuClose(bool sold, Flow f)
        {
            if (sold)
            {
                if (HasConnections(onTrained))
                {
                    onTrained.Call(f);
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
            }
            else
            {
                if (HasConnections(onCancel))
                {
                    onCancel.Call(f);
                }
                else
                {
                    Graph.TriggerBranchEnd();
                }
            }
        }
    }
}
