/*
 * Event node that relays the game's load-screen enable, disable and pre-disable events to three
 * flow outputs. It subscribes to the static GarratoGame events when the graph starts and
 * unsubscribes when it stops. Each event starts a new Flow on its own output.
 */
using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("On Loading Screen Show")]
    [Category("Quest")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnLoadingScreenShow : RaltadexFlowNode
    {
        private FlowOutput onEnable;
        private FlowOutput onDisable;
        private FlowOutput onPreDisable;

        protected override void RegisterPorts()
        {
            onEnable = AddFlowOutput("On Enable");
            onDisable = AddFlowOutput("On Disable");
            onPreDisable = AddFlowOutput("On Pre Disable");
        }

        public override void OnGraphStarted()
        {
            // These events are static, so the node stays reachable until OnGraphStoped removes the
            // handlers. Starting twice without a stop in between would fire each output twice per
            // event.
            GarratoGame.OnLoadScreenDisable += OnLoadScreenDisable;
            GarratoGame.OnLoadScreenEnable += OnLoadScreenEnable;
            GarratoGame.OnLoadScreenPreDisable += OnLoadScreenPreDisable;
        }

        public override void OnGraphStoped()
        {
            GarratoGame.OnLoadScreenDisable -= OnLoadScreenDisable;
            GarratoGame.OnLoadScreenEnable -= OnLoadScreenEnable;
            GarratoGame.OnLoadScreenPreDisable -= OnLoadScreenPreDisable;
        }

        private void OnLoadScreenEnable()
        {
            onEnable.Call(new Flow());
        }
        private void OnLoadScreenDisable()
        {
            onDisable.Call(new Flow());
        }
        private void OnLoadScreenPreDisable()
        {
            onPreDisable.Call(new Flow());
        }
    }
}
