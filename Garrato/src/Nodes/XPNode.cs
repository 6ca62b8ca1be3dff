/*
 * A flow node that gives the player experience and then continues. Begin runs AddXP and calls Out
 * even when no player exists.
 */
using UnityEngine;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Garrato.Utility;
using Garrato.UI;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Add XP")]
    [FlowCanvas.FlowNode.ContextDefinedInputs(typeof(Flow))]
    [FlowCanvas.FlowNode.ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class XPNode : RaltadexFlowNode
    {
        public BBParameter<int> addAmount;

        private FlowOutput output;
        protected override void RegisterPorts()
        {
            var inPort = AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");

            StartPortRows();

            var portRow = new PortRow(inPort, output, true, false, true);
            AddPortRow(portRow);
        }
        private void Begin(Flow f)
        {
            AddXP();
            output.Call(f);
        }
        private void AddXP()
        {
            PlayerCharacter player = PlayerCharacter.instance;
            // Without a player instance, neither the XP nor the message is sent.
            if (player == null) return;

            player.Stats.AddExperiencePoints(addAmount.value);
            // The message carries the same amount read from addAmount, so the XP shown matches the
            // XP added.
            MessagingSystem.SendLegacyMessage(new ShowXPGivenMessage() { xp = addAmount.value });
        }
    }
}
