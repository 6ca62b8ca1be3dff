/*
 * Records, for one dialog graph identified by name, which choices of which nodes the player has
 * entered. While it is registered to a graph instance, it adds node and choice IDs from the
 * graph's OnNodeEnter event; the controller and nodes query them later through
 * IsNodeChoiceEntered.
 */
using UnityEngine;
using System.Collections.Generic;
using Garrato.Dialog.Nodes;
using FlowCanvas;
using NodeCanvas.Framework;

namespace Garrato.Dialog
{
    public class EnteredDialogNodeList
    {
        [SerializeField] string graphID;
        /// <summary>
        /// Maps a node ID to the choice IDs entered on it; each pair is stored once.
        /// </summary>
        [SerializeField] Dictionary<int, List<int>> enteredNodes = new Dictionary<int, List<int>>();

        DialogFlowGraph graph;

        /// <summary>
        /// Also sets graphID from the instance name, which is how EnteredDialogState later finds
        /// this record.
        /// </summary>
        public void RegisterGraphInstance(DialogFlowGraph graph)
        {
            this.graph = graph;
            graphID = graph.name;
            this.graph.OnNodeEnter += OnChoiceSelect;
            if (enteredNodes == null)
                enteredNodes = new Dictionary<int, List<int>>();
        }

        /// <summary>
        /// Stops recording but keeps the entered choices, so they can still be queried.
        /// </summary>
        public void UnregisterGraphInstance()
        {
            if (graph == null)
                return;

            graph.OnNodeEnter -= OnChoiceSelect;
            graph = null;
        }

        public bool IsNodeChoiceEntered(int nodeID, int choiceID)
        {
            if (!enteredNodes.ContainsKey(nodeID))
                return false;

            return enteredNodes[nodeID].Contains(choiceID);
        }

        public bool IsNodeChoiceEntered(FlowNode node, int choiceID)
        {
            if (!enteredNodes.ContainsKey(node.ID))
                return false;

            return enteredNodes[node.ID].Contains(choiceID);
        }

        public bool MatchesGraphInstance(DialogFlowGraph graphInstance)
        {
            return graphInstance.name == graphID;
        }

        public bool MatchesGraphID(string id)
        {
            return graphID == id;
        }

        void OnChoiceSelect(FlowNode node, int choiceID)
        {
            if (!enteredNodes.ContainsKey(node.ID))
            {
                enteredNodes.Add(node.ID, new List<int>());
            }

            if (!enteredNodes[node.ID].Contains(choiceID))
            {
                enteredNodes[node.ID].Add(choiceID);
            }
        }
    }
}
