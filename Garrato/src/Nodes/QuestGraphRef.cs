/*
 * Serializable reference to a quest: either the one the surrounding graph belongs to (Self) or a
 * serialized asset (Custom).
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
	public class QuestGraphRef : GraphRef
	{
		private enum QuestRefType
		{

			Self,

			Custom,
		}

		[SerializeField] [ExposeField] 
		private QuestRefType questSelectionType = QuestRefType.Self;
		[SerializeField] [ExposeField] 
		private QuestData quest;

		public QuestData GetQuest(FlowNode node)
		{
			FlowGraph graph = node.flowGraph;
			return GetQuest(graph, GetGraphType(graph), false);
		}

		public QuestData GetQuest(Task task)
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			return GetQuest(graph, GetGraphType(graph), true);
		}

		/// <summary>
		/// In dialog graphs, or graphs with no flags besides none, Self uses the dialog's attached
		/// quest and falls back to the serialized quest when none is attached. In quest graphs,
		/// Custom returns the serialized quest. Any other case, including Self in a quest graph,
		/// walks up to the nearest QuestFlowGraph and returns its attached quest or null.
		/// </summary>
		private QuestData GetQuest(FlowGraph graph, GraphType type, bool isTask)
		{
			if ((type & GraphType.dialog) != 0 || type == GraphType.none) {
				QuestData attached = GetParentGraphOfType<DialogFlowGraph>(graph)?.AttachedQuest;
				if (attached != null && questSelectionType == QuestRefType.Self)
					return attached;
				else
					return quest;
			} else if ((type & GraphType.quest) != 0 && questSelectionType == QuestRefType.Custom) {
				return quest;
			}

			return GetParentGraphOfType<QuestFlowGraph>(graph)?.AttachedQuest ?? null;
		}
    }
}
