/*
 * Flow node whose action hides the game UI's dialog panel; it registers no ports beyond those of
 * its base class.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Dialog.Nodes
{

    [Category("Dialog"), Name("Hide Dialog"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class HideDialogNode : SimpleRaltadexFlowNode
    {
        protected override void RegisterAdditionalPorts() { }

        protected override void Execute() => GarratoGame.instance.gameUI.dialogPanel.HideUI();
    }
}
