/*
 * Exposes flow outputs for a quest's start, success and failure. When the graph starts, it
 * subscribes to the state-change event of the quest instance attached to the owning graph.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("On Quest State Change", 0)]
	[Color("ff5c5c")]
	public class OnQuestStateChange : RaltadexFlowNode
	{
		private FlowOutput startFlow;
		private FlowOutput succeedFlow;
		private FlowOutput failFlow;
		protected override void RegisterPorts()
		{
			startFlow = AddFlowOutput("On Start", "");
			succeedFlow = AddFlowOutput("On Succeed", "");
			failFlow = AddFlowOutput("On Fail", "");
		}

		public override void OnGraphStarted()
		{
			((graph as IQuestOwnedGraph)?.AttachedQuest?.GetInstance()).OnStateChange += OnStateChange;
		}

		/// <summary>
		/// Each state is checked separately, and states other than these three call no output.
		/// </summary>
		private void OnStateChange(QuestState state)
		{
			if (state == QuestState.started)
			{
				startFlow.Call(default(Flow));
			}
			if (state == QuestState.succeeded)
			{
				succeedFlow.Call(default(Flow));
			}
			if (state == QuestState.failed)
			{
				failFlow.Call(default(Flow));
			}
		}
	}
}
