using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("Check if Loading Screen Open")]
    [Category("Quest")]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class CheckLoadingScreenOpen : RaltadexFlowNode
    {
        protected override void RegisterPorts()
        {
            // Polled each time the value is read; needs GarratoGame.instance to exist.
            AddValueOutput("IsOpen", () => GarratoGame.instance.isLoadScreenEnabled);
        }
    }
}
