/*
 * Fires the "On Trigger" flow output each time a quest event triggers, subscribing when the graph
 * starts and unsubscribing when it stops.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[Name("On Quest Event", 0)]
	[ContextDefinedOutputs(typeof(Flow))]
	[Color("ff5c5c")]
	public class OnQuestEventNode : RaltadexFlowNode
	{
		public QuestEventGraphRef questEvent = new QuestEventGraphRef();
		private FlowOutput output;
		/// <summary>
		/// Holds the event actually subscribed, so stopping unsubscribes that same object even if
		/// questEvent would now resolve to a different one.
		/// </summary>
		private QuestEvent subscribedEvent;
		protected override void RegisterPorts()
		{
			output = AddFlowOutput("On Trigger", "");
		}

		public override void OnGraphStarted()
		{
			QuestEvent e = questEvent.GetEvent(this);
			// An unresolved event means no subscription, so the node never fires.
			if (e != null)
			{
				e.onTrigger += OnTrigger;
				subscribedEvent = e;
			}
		}

		public override void OnGraphStoped()
		{
			if (subscribedEvent != null)
			{
				subscribedEvent.onTrigger -= OnTrigger;
				subscribedEvent = null;
			}
		}

		private void OnTrigger()
		{
			output.Call(default(Flow));
		}
	}
}
