/*
 * A flow graph asset for dialog that passes node activity to the DialogController. Nodes call
 * SetSpeakValue, SetMultipleChoice, TriggerBranchEnd, CloseDialog and TriggerOnEnterNode, and
 * these raise events that the controller and EnteredDialogNodeList subscribe to. OnBranchEnd
 * carries (success, close): close=false returns to the topic list and close=true ends the dialog.
 * The graph can also name the quest it belongs to.
 */
using Garrato.Dialog.Nodes;
using Garrato.Nodes;
using Garrato.Questing;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using System;
using System.Linq;
using Unity.Profiling;
using UnityEngine;

namespace Garrato.Dialog
{
    [CreateAssetMenu(menuName = "Garrato/Dialog/Dialog Flow Graph")]
    public class DialogFlowGraph : ObjectFlowGraph, IQuestOwnedGraph
    {
        public event Action<string> OnTopicTagSet;
        public event Action OnTopicTagClear;
        public event Action<bool, bool> OnBranchEnd;
        public event Action<DialogFlowNode, int> OnNodeEnter;
        public event Action<StatementInfo> OnSpeakValueSet;
        public event Action<MultipleChoiceInfo> OnMultipleChoiceSet;
        public DialogController Controller { get; private set; } 
        /// <summary>
        /// The lookup adds a new empty record when the player has none for this graph's name.
        /// </summary>
        public EnteredDialogNodeList EnteredDialogNodeList => PlayerCharacter.instance.EnteredDialogState.FindEnteredDialogNodeList(this);

        TopicFlowNode[] cachedOrderedTopics;

        [SerializeField]
        QuestData attachedQuest;

        public TopicFlowNode[] GetOrderedTopics()
        {
            // In the editor the list is rebuilt on every call, so node edits show up at once.
            // Elsewhere it is built once and cached.
            if (UnityEngine.Application.isEditor || cachedOrderedTopics == null)
            {
                var ret = GetAllNodesOfType<TopicFlowNode>().OrderByDescending(n => ((ITopicNode)n).Importance).ToArray();
                cachedOrderedTopics = ret;
                return ret;
            }

            return cachedOrderedTopics;
        }

        public void EnableTopicTagFilter(string filter)
        {
            OnTopicTagSet?.Invoke(filter);
        }

        public void DisableTopicTagFilter()
        {
            OnTopicTagClear?.Invoke();
        }

        public void InitDialog(DialogController controller)
        {
            Controller = controller;
        }

        public void SetSpeakValue(StatementInfo info)
        {
            OnSpeakValueSet?.Invoke(info);
        }

        public void SetMultipleChoice(MultipleChoiceInfo info)
        {
            OnMultipleChoiceSet?.Invoke(info);
        }

        public void TriggerBranchEnd()
        {
            // Successful end without closing, so the controller shows the topic list again.
            OnBranchEnd?.Invoke(true, false);
        }

        public void TriggerOnEnterNode(DialogFlowNode node, int choiceID)
        {
            OnNodeEnter?.Invoke(node, choiceID);
        }

        /// <summary>
        /// Ends the branch and closes the dialog
        /// </summary>
        public void CloseDialog()
        {
            OnBranchEnd?.Invoke(true, true);
        }

        /// <summary>
        /// Runs the node with this graph's agent and blackboard. An Error status ends the dialog as
        /// a failure: success=false, close=true.
        /// </summary>
        public void StartNode(DialogFlowNode node)
        {
            if (node.Execute(agent, blackboard) == Status.Error)
            {
                OnBranchEnd?.Invoke(false, true);
            }
        }

        protected override void OnGraphStoped()
        {
            base.OnGraphStoped();

            // Fail-safe in case the graph stopped on it's own
            OnBranchEnd?.Invoke(true, true);
        }

        public QuestData AttachedQuest
        {
            get { return attachedQuest; }
            set { attachedQuest = value; }
        }
    }
}
