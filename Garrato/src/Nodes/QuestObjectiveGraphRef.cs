/*
 * Reference to a quest phase and one objective within it, identified by questPhaseID and
 * questObjectiveID. Both lookups choose the quest the same way: the surrounding graph's attached
 * quest when GetGraphType reports exactly quest, and the serialized questAsset otherwise.
 * Objectives are reached through their phase.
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
	[System.Serializable]
	public class QuestObjectiveGraphRef : GraphRef
	{
		[SerializeField] [ExposeField]
		private QuestData questAsset;
		[SerializeField] [ExposeField] 
		private int questPhaseID;
		[SerializeField] [ExposeField] 
		private int questObjectiveID;


		/// <summary>
		/// Returns the serialized asset, which can differ from the quest used when the graph
		/// supplies one.
		/// </summary>
		public QuestData GetQuest()
		{
			return questAsset;
		}

		public QuestObjective GetObjective(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetObjective(graph, GetGraphType(graph), false);
		}

		public QuestObjective GetObjective(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetObjective(graph, GetGraphType(graph), true);
		}

		private QuestObjective GetObjective(FlowGraph graph, GraphType type, bool isTask)
		{
			if (type == GraphType.quest)
			{
				QuestData attachedAsset = GetAttachedQuestData(graph);
				if (attachedAsset == null)
					return null;
				// For example, phase 2 with objective 5 first fetches phase 2 and then its
				// objective 5. If phase 2 does not exist, the null-conditional stops there and
				// null is returned.
				return attachedAsset.GetPhase(questPhaseID)?.GetObjective(questObjectiveID);
			}
			else
			{
				if (questAsset == null)
					return null;
				return questAsset.GetPhase(questPhaseID)?.GetObjective(questObjectiveID);
			}
		}

		public QuestPhase GetPhase(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetPhase(graph, GetGraphType(graph), false);
		}

		public QuestPhase GetPhase(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetPhase(graph, GetGraphType(graph), true);
		}

		/// <summary>
		/// Uses the same quest selection as GetObjective but stops at the phase.
		/// </summary>
		private QuestPhase GetPhase(FlowGraph graph, GraphType type, bool isTask)
		{
			if (type == GraphType.quest)
			{
				QuestData attachedAsset = GetAttachedQuestData(graph);
				if (attachedAsset == null)
					return null;
				return attachedAsset.GetPhase(questPhaseID);
			}
			else
			{
				if (questAsset == null)
					return null;
				return questAsset.GetPhase(questPhaseID);
			}
		}
	}
}
