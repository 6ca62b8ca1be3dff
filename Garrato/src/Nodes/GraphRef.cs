/*
 * Base for serializable references that graph nodes use to point at quest or character data. It
 * provides shared helpers that classify the graph a node runs in and find the quest that graph
 * belongs to. Both helpers walk up the parentGraph chain, so nested subgraphs and macros pick up
 * their outer graphs' traits.
 */
using System;
using NodeCanvas;
using NodeCanvas.Framework;
using UnityEngine;
using Object = UnityEngine.Object;
using FlowCanvas;
using Garrato.Dialog;
using Garrato.Questing;


namespace Garrato.Nodes {
    [System.Serializable]
    public class GraphRef {
		/// <summary>
		/// Values are combined as flags. For example, a macro inside a dialog graph with an
		/// attached quest yields none, dialog, quest and macro together, since GetGraphType starts
		/// from none and never clears it.
		/// </summary>
		[Flags]
		protected enum GraphType
		{
			dialog = 1 << 0,
			quest = 1 << 1,
			macro = 1 << 2,
			none = 1 << 3
		}

		protected void LogValidation(string message, object owner)
		{
			if (owner is Node || owner is Graph)
				return;

			if (owner is Task task) {
				if (task.ownerSystem is Node || task.ownerSystem is Graph)
					return; 
			}
		}

		protected GraphType GetGraphType(FlowGraph graph)
		{
			GraphType result = GraphType.none;
			DialogFlowGraph dialogGraph = GetParentGraphOfType<DialogFlowGraph>(graph);
			if (dialogGraph != null)
			{
				result |= GraphType.dialog;
				if (dialogGraph.AttachedQuest != null)
					result |= GraphType.quest;
			}

			if (GetParentGraphOfType<QuestFlowGraph>(graph) != null)
				result |= GraphType.quest;

			if (GetParentGraphOfType<FlowCanvas.Macros.Macro>(graph) != null)
				result |= GraphType.macro;

			return result;
		}

		/// <summary>
		/// Checks the graph itself first, then each ancestor in turn, returning the nearest match
		/// or null.
		/// </summary>
		protected T GetParentGraphOfType<T>(Graph graph)
			where T : Graph
		{
			if (graph == null)
				return null;

			T result = graph as T;
			while (graph.parentGraph != null && result == null) {
				result = graph.parentGraph as T;
				graph = graph.parentGraph;
			}

			return result;
		}

		private IQuestOwnedGraph GetParentGraphOfQuestOwned(Graph graph)
		{
			if (graph == null)
				return null;

			IQuestOwnedGraph result = graph as IQuestOwnedGraph;
			while (graph.parentGraph != null && result == null) {
				result = graph.parentGraph as IQuestOwnedGraph;
				graph = graph.parentGraph;
			}

			return result;
		}

		protected QuestData GetAttachedQuestData(Graph graph)
		{
			if (graph == null)
				return null;
			
			// Lookup order is the nearest quest-owned graph in the parent chain, then a blackboard
			// variable named quest. If neither exists, an error is logged and null is returned.
			IQuestOwnedGraph qog = GetParentGraphOfQuestOwned(graph);
			if(qog != null)
            {
				return qog.AttachedQuest;
            }else if (graph.blackboard.variables.ContainsKey("quest"))
			{
                return graph.blackboard.GetVariable<QuestData>("quest").value;
			}else
            {
				Debug.LogError("Could not find parent for " + graph.name);
				return null;
            }
		}
    }
}
