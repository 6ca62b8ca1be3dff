/*
 * Serializable reference to one event of a quest, chosen by questEventID. The event is looked up
 * in the quest attached to the surrounding graph when GetGraphType reports exactly quest, and
 * otherwise in the serialized questAsset. Either path returns null when no quest is available.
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
	public class QuestEventGraphRef : GraphRef
	{
		[SerializeField] [ExposeField] 
		private QuestData questAsset;
		[SerializeField] [ExposeField] 
		private int questEventID;


		/// <summary>
		/// Returns the serialized asset only, not any quest resolved from the graph.
		/// </summary>
		public QuestData GetQuest()
		{
			return questAsset;
		}

		public QuestEvent GetEvent(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetEvent(graph, GetGraphType(graph), false);
		}

		public QuestEvent GetEvent(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetEvent(graph, GetGraphType(graph), true);
		}

		private QuestEvent GetEvent(FlowGraph graph, GraphType type, bool isTask)
		{
			if (type == GraphType.quest) {
				QuestData attachedAsset = GetAttachedQuestData(graph);
				if (attachedAsset == null)
					return null;
				return attachedAsset.GetQuestEventByID(questEventID);
			} else {
				if (questAsset == null)
					return null;
				return questAsset.GetQuestEventByID(questEventID);
			}
		}
	}
}
