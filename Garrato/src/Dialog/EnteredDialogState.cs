/*
 * Holds the player's list of entered-choice records, one per graph name, and looks up records
 * either by graph instance or by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Dialog
{
    [System.Serializable]
    public class EnteredDialogState
    {
        [SerializeField] public List<EnteredDialogNodeList> enteredDialogNodeLists = new List<EnteredDialogNodeList>();

        /// <summary>
        /// Never returns null. If nothing matches, a new empty record is added and returned; it
        /// matches no graph until RegisterGraphInstance sets its ID.
        /// </summary>
        public EnteredDialogNodeList FindEnteredDialogNodeList(DialogFlowGraph graphInstance)
        {
            foreach (var nodeList in enteredDialogNodeLists)
            {
                if (nodeList.MatchesGraphInstance(graphInstance))
                    return nodeList;
            }

            var newNodeList = new EnteredDialogNodeList();
            enteredDialogNodeLists.Add(newNodeList);
            return newNodeList;
        }

        /// <summary>
        /// Returns null when no record has this name; nothing is added.
        /// </summary>
        public EnteredDialogNodeList FindEnteredDialogNodeList(string graphID)
        {
            foreach (var nodeList in enteredDialogNodeLists)
            {
                if (nodeList.MatchesGraphID(graphID))
                    return nodeList;
            }

            return null;
        }
    }
}
