/*
 * Fires flow outputs when a referenced time-period quest object starts or ends. The object is
 * resolved when the graph starts and then kept, so the stop handler unsubscribes from the same
 * object it subscribed to.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[Name("On Time Period", 0)]
	[ContextDefinedOutputs(typeof(Flow))]
	[Color("ff5c5c")]
	[ExecutionPriority(1)]
	public class OnTimePeriodEvent : RaltadexFlowNode
	{
		[QuestObjectFilter(typeof(TimePeriodQuestObject))]
		public QuestObjectGraphRef timePeriodRef = new QuestObjectGraphRef();
		private TimePeriodQuestObject timePeriod;
		private FlowOutput onStart;
		private FlowOutput onFinish;
		protected override void RegisterPorts()
		{
			onStart = AddFlowOutput("On Period Start", "");
			onFinish = AddFlowOutput("On Period End", "");
		}

		public override void OnGraphStarted()
		{
			timePeriod = timePeriodRef.GetObject<TimePeriodQuestObject>(this);
			// An unresolved reference leaves the node inert, and the null check in OnGraphStoped
			// then skips unsubscribing.
			if (timePeriod == null)
				return;
			timePeriod.OnPeriodStart += OnPeriodStart;
			timePeriod.OnPeriodStop += OnPeriodStop;
		}

		public override void OnGraphStoped()
		{
			if (timePeriod == null)
				return;
			timePeriod.OnPeriodStart -= OnPeriodStart;
			timePeriod.OnPeriodStop -= OnPeriodStop;
		}

		private void OnPeriodStart()
		{
			onStart.Call(default(Flow));
		}

		private void OnPeriodStop()
		{
			onFinish.Call(default(Flow));
		}
	}
}
