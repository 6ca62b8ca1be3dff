/*
 * Serializable reference to a single phase of a quest by questPhaseID. It is resolved against the
 * surrounding graph's attached quest when GetGraphType reports exactly quest, and against the
 * serialized questAsset otherwise. Null comes back when the chosen quest is missing.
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
	public class QuestPhaseGraphRef : GraphRef
	{
		[SerializeField] [ExposeField] 
		private QuestData questAsset;
		[SerializeField] [ExposeField] 
		private int questPhaseID;

		/// <summary>
		/// Gives the serialized asset without consulting the graph.
		/// </summary>
		public QuestData GetQuest()
		{
			return questAsset;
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

		private QuestPhase GetPhase(FlowGraph graph, GraphType type, bool isTask)
		{
			if (type == GraphType.quest) {
				QuestData attachedAsset = GetAttachedQuestData(graph);
				if (attachedAsset == null)
					return null;
				return attachedAsset.GetPhase(questPhaseID);
			} else {
				if (questAsset == null)
					return null;
				return questAsset.GetPhase(questPhaseID);
			}
		}
	}
}
