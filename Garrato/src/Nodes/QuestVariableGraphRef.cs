/*
 * Reference to a quest variable by questVariableID, with accessors that read and write its value
 * on the quest's runtime instance. The file also defines a QuestVariableFilter attribute that
 * stores a type in variableType. Which variable definition is found depends on the graph, as in
 * the other quest references. The value accessors, however, always go through the serialized
 * questAsset's instance, keyed by the variable's friendlyID.
 */
using System;
using UnityEngine;
using NodeCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using FlowCanvas.Nodes;
using Garrato.Dialog;
using Garrato.Questing;


namespace Garrato.Nodes
{
	public class QuestVariableFilter : Attribute {
		public Type variableType;
		public QuestVariableFilter(Type variableType) {
			this.variableType = variableType;
        }
	}
	[System.Serializable]
	public class QuestVariableGraphRef : GraphRef
	{
		[SerializeField] [ExposeField] 
		private QuestData questAsset;
		[SerializeField] [ExposeField]
		private int questVariableID;


		public QuestData GetQuest()
		{
			return questAsset;
		}

		/// <summary>
		/// Finds the variable definition through the node's graph, then writes the value under its
		/// friendlyID on the instance from questAsset.GetInstance(). Both the asset and the
		/// variable must resolve.
		/// </summary>
		public void SetVariableValue<T>(FlowNode node, T value)
		{
			questAsset.GetInstance().SetVariable(GetVariable(node).friendlyID, value);
		}

		public void SetVariableValue(FlowNode node, object value)
		{
			questAsset.GetInstance().SetVariable(GetVariable(node).friendlyID, value);
		}

		public T GetVariableValue<T>(FlowNode node)
		{
			// The stored object is cast to T, so a value of another type throws
			// InvalidCastException, for example an int read as string.
			return (T)questAsset.GetInstance().GetVariable(GetVariable(node).friendlyID);
		}

		public object GetVariableValue(FlowNode node)
		{
			return questAsset.GetInstance().GetVariable(GetVariable(node).friendlyID);
		}

		/// <summary>
		/// Only checks that the variable definition resolves, not that the instance holds a value
		/// for it.
		/// </summary>
		public bool VariableValueExists(FlowNode node)
		{
			return GetVariable(node) != null;
		}

		public QuestVariable GetVariable(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetVariable(graph, GetGraphType(graph), false);
		}

		public QuestVariable GetVariable(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetVariable(graph, GetGraphType(graph), true);
		}

		/// <summary>
		/// Graphs classified as exactly quest use their attached quest. Others use questAsset and
		/// return null when it is unset.
		/// </summary>
		private QuestVariable GetVariable(FlowGraph graph, GraphType type, bool isTask)
		{
			if (type == GraphType.quest) {
				QuestData attachedAsset = GetAttachedQuestData(graph);
				if (attachedAsset == null)
					return null;
				return attachedAsset.GetQuestVariableByID(questVariableID);
			} else {
				if (questAsset == null)
					return null;
				return questAsset.GetQuestVariableByID(questVariableID);
			}
		}
	}
}
