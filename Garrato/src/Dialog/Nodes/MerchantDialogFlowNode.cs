/*
 * Dialogue node that opens a trade inventory with the speaking NPC. It resumes flow through "On
 * Sell" or "OnCancel" depending on whether anything was sold. The incoming `Flow` is captured in
 * the close callback so the chosen output is called with it later. An unwired outcome ends the
 * branch instead.
 */
using Garrato.Nodes;

using Sirenix.OdinInspector;

using ParadoxNotion.Design;

using UnityEngine;
using FlowCanvas;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [Name("Trade Menu")]
    [Color("ff7f7f")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class MerchantDialogFlowNode : DialogFlowNode
    {
        FlowInput input;
        FlowOutput onSell;
        FlowOutput onCancel;

        protected override void RegisterPorts()
        {
            input = AddFlowInput("In", In);

            onSell = AddFlowOutput("On Sell");
            onCancel = AddFlowOutput("OnCancel");

            StartPortRows();
            AddPortRow(new PortRow(input, null, true, true, true));
            AddPortRow(null, onSell);
            AddPortRow(null, onCancel);
        }

        void In(Flow f)
        {
            NonPlayerCharacter talkingCharacter = Graph.agent as NonPlayerCharacter;
            // A speaker that is not a `NonPlayerCharacter` has no merchant inventory, so the node
            // logs an error and goes straight to the cancel output.
            if (talkingCharacter == null)
            {
                Debug.LogError("Cannot open merchant menu for non NPC");

                onCancel.Call(f);
                return;
            }

            // Flow pauses here; nothing downstream runs until the trade menu reports back through
            // this callback.
            PlayerCharacter.instance.OpenTradeInventory(talkingCharacter.merchantController.inventory, (sold) =>
                {
                    OnMerchantMenuClose(sold, f);
                });
        }

        /// <summary>
        /// `sold` picks the output, and either path falls back to `TriggerBranchEnd` when its port
        /// has no connection.
        /// </summary>
        private void OnMerchantMenuClose(bool sold, Flow f)
        {
            if(sold)
            {
                if (HasConnections(onSell))
                {
                    onSell.Call(f);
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
