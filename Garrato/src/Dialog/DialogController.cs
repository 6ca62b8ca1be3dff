/*
 * Runs one conversation across several running dialog graphs for a single owner. Init gathers
 * every graph's topic, greeting and goodbye nodes into importance-sorted lists, hooks the graphs'
 * events and registers each graph with the player's record of entered choices. StartDialog plays
 * the first greeting whose conditions pass. Each time a branch ends, OnBranchEnd either finishes
 * the dialog or calls ShowTopics, which hands a flat multiple-choice list to the UI callback.
 * OnTopicSelect maps the picked index back to a node and starts it, so control cycles topics,
 * branch, topics until a goodbye or close; Stop then removes the event hooks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garrato.Dialog.Nodes;
using FlowCanvas.Nodes;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;

namespace Garrato.Dialog
{
    public class DialogController
    {
        const string defaultGoodbyeTopic = "Goodbye";
        const string defaultGoodbyeSpeak = "Goodbye.";
        /// <summary>
        /// Marks a variable that was copied in from another blackboard; OnBlackboardChange appends
        /// it when copying out and strips it when writing back to the owner.
        /// </summary>
        const string copyBlackboardSuffix = "*";
        List<DialogFlowGraph> dialogTreeInstances;
        /// <summary>
        /// Topic nodes from all graphs, without goodbye nodes, sorted by descending importance in
        /// Init; ShowTopics and OnTopicSelect rely on this exact order.
        /// </summary>
        List<ITopicNode> orderedTopicNodes;
        List<GreetingFlowNode> orderedGreetingNodes;
        List<GoodbyeFlowNode> orderedGoodbyeNodes;
        System.Action<StatementInfo> OnSpeakValueSet;
        System.Action<MultipleChoiceInfo> OnMultipleChoiceSet;
        System.Action<bool> OnFinish;
        /// <summary>
        /// Graph that is currently running a greeting, topic or goodbye branch.
        /// </summary>
        DialogFlowGraph currentFocusedTree;
        /// <summary>
        /// Node whose branch is running; OnBranchEnd checks it to decide whether the dialog ends.
        /// </summary>
        ITopicNode currentFocusedTopic;
        IDialogOwner dialogOwner;
        IBlackboard blackboard;
        /// <summary>
        /// Goodbye node offered in the current topic list, or null when the list shows the default
        /// goodbye or no goodbye at all.
        /// </summary>
        GoodbyeFlowNode currentlyDisplayedGoodbyeNode;
        bool showingDefaultGoodbye;
        /// <summary>
        /// Set while OnBlackboardChange copies values, so nested calls made by those writes return
        /// at once instead of recursing.
        /// </summary>
        bool changingBlackboard = false;
        List<BlackboardListener> listeners;
        string topicTagFilter;
        /// <summary>
        /// When true, ShowTopics offers only topics and goodbyes whose TopicTag equals
        /// topicTagFilter.
        /// </summary>
        bool enableTopicTagFilter = false;
        bool showingGreeting = true;

        /// <summary>
        /// Must be called before StartDialog, with graphs that are already running; the callbacks
        /// are stored and OnSpeakValueSet must not be null, because OnBranchEnd calls it without a
        /// check.
        /// </summary>
        public void Init(IDialogOwner dialogOwner, List<DialogFlowGraph> dialogTreeInstances, System.Action<StatementInfo> OnSpeakValueSet, System.Action<MultipleChoiceInfo> OnMultipleChoiceSet, System.Action<bool> OnFinish)
        {
            this.dialogOwner = dialogOwner;

            blackboard = dialogOwner.Blackboard;
            this.OnMultipleChoiceSet = OnMultipleChoiceSet;
            this.OnSpeakValueSet = OnSpeakValueSet;
            this.OnFinish = OnFinish;
            this.dialogTreeInstances = dialogTreeInstances;
            orderedTopicNodes = new List<ITopicNode>();
            orderedGreetingNodes = new List<GreetingFlowNode>();
            orderedGoodbyeNodes = new List<GoodbyeFlowNode>();

            for (int i = 0; i < this.dialogTreeInstances.Count; i++)
            {
                // A graph that is not running contributes no nodes and gets no event hooks.
                if (!dialogTreeInstances[i].isRunning)
                {
                    Debug.LogError($"Dialog Instance must be running - {dialogTreeInstances[i].name}");
                    continue;
                }

                List<ITopicNode> localTopics = new List<ITopicNode>();
                foreach (var node in this.dialogTreeInstances[i].allNodes)
                {
                    // Goodbye nodes are topic nodes too, but they are kept in their own list so
                    // ShowTopics can add at most one of them after all other topics.
                    if (node is ITopicNode && !(node is GoodbyeFlowNode))
                        localTopics.Add((ITopicNode)node);
                }

                orderedTopicNodes.AddRange(localTopics);
                orderedGreetingNodes.AddRange(this.dialogTreeInstances[i].GetAllNodesOfType<GreetingFlowNode>());
                orderedGoodbyeNodes.AddRange(this.dialogTreeInstances[i].GetAllNodesOfType<GoodbyeFlowNode>());

                // Gives the graph this controller, so its nodes can reach it through
                // DialogFlowGraph.Controller.
                this.dialogTreeInstances[i].InitDialog(this);
                this.dialogTreeInstances[i].OnBranchEnd += OnBranchEnd;
                this.dialogTreeInstances[i].OnMultipleChoiceSet += OnMultipleChoiceSet;
                // The graphs raise the UI callbacks directly, so speech and choices produced
                // inside a branch bypass this class.
                this.dialogTreeInstances[i].OnSpeakValueSet += OnSpeakValueSet;
            }

            // OrderByDescending is a stable sort, so nodes of equal importance keep graph order
            // first and node order within a graph second.
            orderedTopicNodes = orderedTopicNodes.OrderByDescending(x => x.Importance).ToList();
            orderedGreetingNodes = orderedGreetingNodes.OrderByDescending(x => x.GetImportance()).ToList();
            orderedGoodbyeNodes = orderedGoodbyeNodes.OrderByDescending(x => ((ITopicNode)x).Importance).ToList();

            for (int i = 0; i < this.dialogTreeInstances.Count; i++)
            {
                // This lookup adds a new list when none matches, so the null branch below only
                // matters if the lookup returns null.
                EnteredDialogNodeList nodeList = PlayerCharacter.instance.EnteredDialogState.FindEnteredDialogNodeList(this.dialogTreeInstances[i]);
                if (nodeList == null)
                {
                    nodeList = new EnteredDialogNodeList();
                    PlayerCharacter.instance.EnteredDialogState.enteredDialogNodeLists.Add(nodeList);
                }

                // Registering subscribes the list to the graph's node-enter event, so choices made
                // from now on are recorded.
                nodeList.RegisterGraphInstance(this.dialogTreeInstances[i]);
            }
        }

        /// <summary>
        /// The record is found by the graph's name, so all instances of one graph share the same
        /// history.
        /// </summary>
        public bool ChoiceEntered(DialogFlowNode node, int choiceID)
        {
            EnteredDialogNodeList nodeList = PlayerCharacter.instance.EnteredDialogState.FindEnteredDialogNodeList(node.Graph);
            if (nodeList == null)
                return false;

            return nodeList.IsNodeChoiceEntered(node, choiceID);
        }

        /// <summary>
        /// Expects "graphName.nodeID.choiceID", for example "Tavern.12.0", which checks choice 0 of
        /// node 12. A graph name containing a dot produces more than three parts and returns false.
        /// </summary>
        public bool ChoiceEntered(string fullChoiceID)
        {
            if (fullChoiceID == null)
                return false;

            var split = fullChoiceID.Split(new char[] { '.' });
            if (split.Length != 3)
                return false;

            string graphID = split[0];
            // int.Parse throws a FormatException when the node or choice part is not an integer.
            int nodeID = int.Parse(split[1]);
            int choiceID = int.Parse(split[2]);

            var nodeList = PlayerCharacter.instance.EnteredDialogState.FindEnteredDialogNodeList(graphID);
            if (nodeList == null)
                return false;

            return nodeList.IsNodeChoiceEntered(nodeID, choiceID);
        }

        /// <summary>
        /// Called by every graph when a branch ends. close=true finishes the whole dialog, and so
        /// does the end of a goodbye branch; any other end returns to the topic list.
        /// </summary>
        void OnBranchEnd(bool success, bool close = false)
        {
            // During a quit or reload the game objects that the callbacks touch may already be
            // gone, so nothing is shown.
            if (WorldSingletonManager.IsQuittingOrReloading)
                return;

            // Clears the spoken line before the next list or before finishing.
            OnSpeakValueSet(null);

            if (close)
            {
                OnFinish?.Invoke(success);
                return;
            }

            if (currentFocusedTopic is GoodbyeFlowNode)
            {
                OnFinish?.Invoke(success);
                return;
            }

            ShowTopics();
        }

        /// <summary>
        /// Tries greetings from most to least important and starts only the first one whose
        /// conditions pass.
        /// </summary>
        public void StartDialog()
        {
            showingGreeting = true;
            currentFocusedTopic = null;

            var greetingStarted = false;
            for (int i = 0; i < orderedGreetingNodes.Count; i++)
            {
                if (orderedGreetingNodes[i].PassesConditions())
                {
                    currentFocusedTree = orderedGreetingNodes[i].Graph;
                    currentFocusedTree.StartNode(orderedGreetingNodes[i]);
                    greetingStarted = true;
                    break;
                }
            }

            // Without a greeting, the dialog goes straight to the topic list, because
            // currentFocusedTopic is null and OnBranchEnd falls through to ShowTopics.
            if (!greetingStarted)
            {
                OnBranchEnd(true);
            }
        }

        void ShowTopics()
        {
            currentFocusedTopic = null;
            // Holds one entry per topic node, in orderedTopicNodes order, plus at most one goodbye
            // entry at the end. Filtered-out nodes get an empty entry so that outer indices still
            // match node indices.
            var nestedStatements = new List<List<Statement>>();
            var visibleStatementInfos = new List<Statement>();
            for (int i = 0; i < orderedTopicNodes.Count; i++)
            {
                if (enableTopicTagFilter && orderedTopicNodes[i].TopicTag != topicTagFilter)
                {
                    nestedStatements.Add(new List<Statement>());
                    continue;
                }

                var nodeTopics = orderedTopicNodes[i].GetTopicStatements();
                visibleStatementInfos.AddRange(nodeTopics);
                nestedStatements.Add(nodeTopics);
            }

            currentlyDisplayedGoodbyeNode = null;
            // Picks the most important goodbye that passes its conditions and the filter and has
            // at least one statement, and shows only its first statement.
            for (int i = 0; i < orderedGoodbyeNodes.Count; i++)
            {
                if (orderedGoodbyeNodes[i].PassesConditions())
                {
                    if (!enableTopicTagFilter || ((ITopicNode)orderedGoodbyeNodes[i]).TopicTag == topicTagFilter)
                    {
                        var nodeTopics = ((ITopicNode)orderedGoodbyeNodes[i]).GetTopicStatements();
                        if (nodeTopics.Count > 0)
                        {
                            currentlyDisplayedGoodbyeNode = orderedGoodbyeNodes[i];

                            var info = nodeTopics[0];
                            visibleStatementInfos.Add(info);
                            nestedStatements.Add(new List<Statement>() { nodeTopics[0] });
                            break;
                        }
                    }
                }
            }

            // The built-in goodbye appears only when no tag filter is active, so a filtered list
            // may offer no way out.
            if (currentlyDisplayedGoodbyeNode == null)
            {
                if (!enableTopicTagFilter)
                {
                    var defaultGoodbye = new Statement(defaultGoodbyeTopic);
                    visibleStatementInfos.Add(defaultGoodbye);
                    nestedStatements.Add(new List<Statement>() { defaultGoodbye });
                }
            }

            // The closure keeps this call's nestedStatements, so a selection is decoded against
            // the same list the UI was shown.
            MultipleChoiceInfo choiceInfo = new MultipleChoiceInfo(visibleStatementInfos, (index) =>
            {
                OnTopicSelect(index, nestedStatements);
            });
            OnMultipleChoiceSet?.Invoke(choiceInfo);
        }

        /// <summary>
        /// Turns the flat index into an outer index (the node) and an inner index (the statement).
        /// For entry counts [2,0,3,1] and index 3, the running total passes 3 at outer 2 (total 5),
        /// so inner = 3 - (5 - 3) = 1.
        /// </summary>
        void OnTopicSelect(int index, List<List<Statement>> nestedStatements)
        {
            var statementOuterIndex = -1;
            var statementInnerIndex = -1;

            int innerCounter = 0;
            int outerIndex;
            for (outerIndex = 0; outerIndex < nestedStatements.Count; outerIndex++)
            {
                innerCounter += nestedStatements[outerIndex].Count;

                // The check on -1 keeps the first match; the loop still runs to the end, but later
                // entries change nothing.
                if (index < innerCounter && statementOuterIndex == -1)
                {
                    statementOuterIndex = outerIndex;
                    statementInnerIndex = nestedStatements[outerIndex].Count - (innerCounter - index);
                }
            }

            // The goodbye, when present, is always the last entry, so any index whose outer index
            // falls within orderedTopicNodes is a topic.
            if (statementOuterIndex != -1 && statementOuterIndex < orderedTopicNodes.Count)
            {
                currentFocusedTopic = orderedTopicNodes[statementOuterIndex];

                // Tells the node which of its statements was picked before its branch starts.
                currentFocusedTopic.SelectTopicIndex(statementInnerIndex);
                currentFocusedTree = (currentFocusedTopic as DialogFlowNode).Graph;
                currentFocusedTree.StartNode(currentFocusedTopic as DialogFlowNode);
            }
            else
            {
                // This path is taken for the goodbye entry and also for an index past every entry.
                if (currentlyDisplayedGoodbyeNode != null)
                {
                    currentFocusedTopic = currentlyDisplayedGoodbyeNode;
                    currentFocusedTree = (currentFocusedTopic as DialogFlowNode).Graph;
                    currentFocusedTree.StartNode(currentFocusedTopic as DialogFlowNode);
                }
                else
                {
                    // No graph is in focus for the built-in goodbye. Its callback closes the
                    // dialog with success once the line has been shown.
                    currentFocusedTree = null;
                    StatementInfo goodbyeInfo = new StatementInfo(new Statement(defaultGoodbyeSpeak), () =>
                    {
                        OnBranchEnd(true, true);
                    });
                    OnSpeakValueSet?.Invoke(goodbyeInfo);
                }
            }
        }

        /// <summary>
        /// Goes through every graph given to Init, including any skipped there. Each graph's
        /// blackboard is passed with the owner's and the player's to
        /// RaltadexFlowGraph.CopyVariablesToCharacters, then its hooks and choice recording are
        /// removed.
        /// </summary>
        public void Stop()
        {
            foreach (var graph in dialogTreeInstances)
            {
                Garrato.Nodes.RaltadexFlowGraph.CopyVariablesToCharacters(graph.blackboard, dialogOwner.Blackboard, PlayerCharacter.instance.blackboard.blackboard);

                graph.OnBranchEnd -= OnBranchEnd;
                graph.OnMultipleChoiceSet -= OnMultipleChoiceSet;
                graph.OnSpeakValueSet -= OnSpeakValueSet;
                PlayerCharacter.instance.EnteredDialogState.FindEnteredDialogNodeList(graph)?.UnregisterGraphInstance();
            }
        }

        /// <summary>
        /// Spreads a variable change to the other blackboards. A change that comes from a graph
        /// blackboard is written to the owner's blackboard with its last character removed, so
        /// "Gold*" becomes "Gold". Every graph blackboard other than the source then receives the
        /// value under the name with the suffix.
        /// </summary>
        void OnBlackboardChange(Variable variable, IBlackboard blackboard)
        {
            if (changingBlackboard)
                return;

            changingBlackboard = true;
            if (this.blackboard != blackboard)
            {
                string newName = variable.name.Substring(0, variable.name.Length - copyBlackboardSuffix.Length);
                this.blackboard.SetVariableValue(newName, variable.value);
            }

            for (int i = 0; i < dialogTreeInstances.Count; i++)
            {
                if (dialogTreeInstances[i].blackboard != blackboard)
                {
                    if (!variable.name.EndsWith(copyBlackboardSuffix))
                        dialogTreeInstances[i].blackboard.SetVariableValue(variable.name + copyBlackboardSuffix, variable.value);
                    else
                        dialogTreeInstances[i].blackboard.SetVariableValue(variable.name, variable.value);
                }
            }
            changingBlackboard = false;
        }


        /// <summary>
        /// The filter takes effect the next time ShowTopics builds the list, and it stays in place
        /// until OnTopicTagClear.
        /// </summary>
        void OnTopicTagSet(string filter)
        {
            topicTagFilter = filter;
            enableTopicTagFilter = true;
        }

        void OnTopicTagClear()
        {
            enableTopicTagFilter = false;
        }
    }
}
