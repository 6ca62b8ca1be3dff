/*
 * Fires a flow output when a chosen quest variable changes and exposes that variable's current
 * value. The variable is either a reference picked from a quest, or a custom one named by string,
 * with its quest and type set by hand. customVariable selects which set of fields applies
 * throughout. The node subscribes to the quest instance's variable-change event on graph start,
 * and unsubscribes on stop unless the world is quitting or reloading.
 */
using System;
using FlowCanvas;
using Garrato.Nodes;
using ParadoxNotion.Design;

namespace Garrato.Questing.Nodes
{
	[Category("Quest")]
	[Name("On Quest Variable Change", 0)]
	[Color("ff5c5c")]
	[ContextDefinedOutputs(typeof(Flow))]
	[ExecutionPriority(1)]
	public class OnQuestVariableChangeNode : RaltadexFlowNode
	{
		[ShowIf("customVariable", 0)]
		public QuestVariableGraphRef variableRef = new QuestVariableGraphRef();
		public bool customVariable;
		[ShowIf("customVariable", 1)]
		public string customVariableName;
		[ShowIf("customVariable", 1)]
		public QuestGraphRef customVariableQuest = new QuestGraphRef();
		[ShowIf("customVariable", 1)]
		public QuestVariable.QuestVariableType customVariableType;
		private FlowOutput onTrigger;
		public override string name
		{
			get
			{
				return "On Quest " + (GetVariableType()?.Name ?? "?") + "Change";
			}
		}

		private Type GetVariableType()
		{
			if (customVariable)
			{
				return QuestVariable.GetTypeFromQuestVarType(customVariableType);
			}
			return variableRef.GetVariable(this)?.type;
		}

		private QuestData GetQuest()
		{
			if (customVariable)
			{
				return customVariableQuest.GetQuest(this);
			}
			return variableRef.GetQuest();
		}

		public override void OnGraphStarted()
		{
			if (GetQuest() != null)
				GetQuest().GetInstance().OnVariableChange += OnVariableChange;
		}

		public override void OnGraphStoped()
		{
			if (!WorldSingletonManager.IsQuittingOrReloading && GetQuest() != null && GetQuest().GetInstance() != null)
				GetQuest().GetInstance().OnVariableChange -= OnVariableChange;
		}

		private void OnVariableChange(string varid)
		{
			if (customVariable)
			{
				if (varid == customVariableName)
				{
					onTrigger.Call(default(Flow));
				}
			}
			else if (varid == variableRef.GetVariable(this)?.internalID.ToString())
			{
				onTrigger.Call(default(Flow));
			}
		}

		protected override void RegisterPorts()
		{
			// If the variable's type cannot be resolved, the Value port is typed bool.
			Type type = GetVariableType() ?? typeof(bool);
			onTrigger = AddFlowOutput("On Change", "");
			AddValueOutput("Value", type, () => GetValue());
		}

		public object GetValue()
		{
			if (customVariable)
			{
				QuestData quest = customVariableQuest.GetQuest(this);
				if (quest == null)
					return null;
				return quest.GetInstance().GetVariable(customVariableName);
			}
			var v = variableRef.GetVariable(this);
			if (v == null)
				return null;
			// The referenced variable is read by its friendlyID, while change events are matched
			// by its internalID.
			return variableRef.GetQuest().GetInstance().GetVariable(v.friendlyID);
		}
	}
}
