/*
 * Creates one flow output per phase of the quest attached to the owning graph, and calls the
 * output whose index matches the phase reported by the quest instance's phase-change event.
 */
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	[Name("On Quest Phase Change", 0)]
	[Color("ff5c5c")]
	public class OnQuestPhaseChange : RaltadexFlowNode
	{
		private FlowOutput[] outflows;
		private QuestData quest;
		private QuestData Quest
		{
			get
			{
				if(quest == null)
				{
					// The quest is cached once found; a graph that is not quest-owned leaves it
					// null.
					quest = (graph as IQuestOwnedGraph)?.AttachedQuest;
				}
				return quest;
			}
		}

		protected override void RegisterPorts()
		{
			QuestData q = Quest;
			outflows = new FlowOutput[q.phases.Count];
			for (int i = 0; i < q.phases.Count; i++)
			{
				outflows[i] = AddFlowOutput(q.phases[i].phaseName, "phase_" + q.phases[i].phaseID);
			}
		}

		public override void OnGraphStarted()
		{
			Quest.GetInstance().OnPhaseChange += OnStageChange;
		}

		private void OnStageChange(int stage)
		{
			// Phase -1 and indices past the phase count are ignored; with three phases, only 0, 1
			// and 2 fire.
			if (stage >= outflows.Length || stage == -1) return;
			outflows[stage].Call(default(Flow));
		}
	}
}
