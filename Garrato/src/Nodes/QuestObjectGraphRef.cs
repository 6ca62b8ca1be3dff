/*
 * Reference to a quest object by questObjectID, alongside a QuestObjectFilter attribute that
 * carries a type in objectType. Callers either pass the quest directly or let the FlowNode and
 * Task overloads classify the graph. The result is cast to the requested QuestObject subtype.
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


namespace Garrato.Nodes {
    public class QuestObjectFilter : Attribute {
        public Type objectType;
        public QuestObjectFilter(Type objectType) {
            this.objectType = objectType;
        }
    }
    [System.Serializable]
	public class QuestObjectGraphRef : GraphRef
	{
		[SerializeField] [ExposeField]
		private QuestData questAsset;
		[SerializeField] [ExposeField]
		private int questObjectID;

		public QuestData GetQuest()
		{
			return questAsset;
		}

		/// <summary>
		/// Uses the given quest as the source regardless of the serialized questAsset. A mismatched
		/// subtype yields null through the as cast.
		/// </summary>
		public T GetObject<T>(QuestData quest) where T : QuestObject
		{
			return GetObject(GraphType.quest, quest) as T;
		}

		public T GetObject<T>(FlowNode node) where T : QuestObject
		{
			FlowGraph graph = node.flowGraph;
			GraphType type = GetGraphType(graph);
			// The attached quest is looked up only when the graph type is exactly quest. Otherwise
			// null is passed and GetObject falls back to questAsset.
			return GetObject(type, type == GraphType.quest ? GetAttachedQuestData(graph) : null) as T;
		}

		public T GetObject<T>(Task task) where T : QuestObject
		{
			FlowGraph graph = task.ownerSystem as FlowGraph;
			GraphType type = GetGraphType(graph);
			return GetObject(type, type == GraphType.quest ? GetAttachedQuestData(graph) : null) as T;
		}

		private QuestObject GetObject(GraphType type, QuestData quest)
		{
			// The quest branch expects the caller to supply a non-null quest. The other branch
			// returns null when questAsset is unset.
			if (type == GraphType.quest) {
				return quest.GetQuestObject(questObjectID);
			} else {
				if (questAsset == null)
					return null;
				return questAsset.GetQuestObject(questObjectID);
			}
		}
	}
}
