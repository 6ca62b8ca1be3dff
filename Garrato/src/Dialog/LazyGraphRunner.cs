/*
 * Keeps a dialog owner's flow graphs as lazily started instances. Containers added through
 * AddGraphAsset are copied into a waiting list and are only pulled from GraphPool and started when
 * a query needs them: ForceAllGraphsRunning starts all of them, and DialogAutoGreetingExists
 * starts dialog graphs that hold an auto greeting. Started instances live in runningGraphs, with
 * their source containers at the same index in runningGraphParents, and every add or remove keeps
 * the two lists paired. Queries such as DialogTopicOrGreetingExists and GetTopicIcons read only
 * started instances. Init must run first, and Destroy shuts the instances down and drops the
 * editor-save hook.
 */
using ImGuiNET;
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Profiling;
using ParadoxNotion;
using NodeCanvas.Framework;
using ParadoxNotion.Services;
using NodeCanvas.BehaviourTrees;
using Garrato.Questing;
using Garrato.Nodes;
using System.Linq;
using Sirenix.OdinInspector;
using Garrato.RecordSystem;
using Garrato.Dialog.Nodes;
using Garrato.AI;

namespace Garrato.Dialog
{
    public class LazyGraphRunner
    {
        static readonly ProfilerMarker checkIfGreetingExistsMarker = new ProfilerMarker("Check Auto Greeting Exists");
        static readonly ProfilerMarker checkIfDialogExistsMarker = new ProfilerMarker("Check Dialog Exists");

        /// <summary>
        /// Copies of added containers whose graphs have not been instanced yet; AddGraphAsset fills
        /// this list and the start paths drain it.
        /// </summary>
        List<CharacterGraphContainer> unInstancedGraphs;

        /// <summary>
        /// Started instances; entry i was started from runningGraphParents[i], so the two lists are
        /// added to and removed from together.
        /// </summary>
        List<ObjectFlowGraph> runningGraphs;
        public List<ObjectFlowGraph> RunningGraphs => runningGraphs;
        /// <summary>
        /// Builds a new list on every read, holding only the running instances that are
        /// DialogFlowGraphs.
        /// </summary>
        public List<DialogFlowGraph> RunningDialogGraphs
        {
            get
            {
                List<DialogFlowGraph> dialogGraphs = new List<DialogFlowGraph>();
                foreach (ObjectFlowGraph g in runningGraphs)
                {
                    if ((g as DialogFlowGraph) != null)
                        dialogGraphs.Add((DialogFlowGraph) g);
                }
                return dialogGraphs;
            }
        }
        List<CharacterGraphContainer> runningGraphParents;
        IDialogOwner owner;
        /// <summary>
        /// Time and result of the last DialogTopicOrGreetingExists scan, used to throttle repeated
        /// scans.
        /// </summary>
        float lastHasDialogCheckTime;
        bool lastHasDialogCheckValue;

        /// <summary>
        /// Must run before any other member, since it creates the three lists. Removing the handler
        /// before adding it keeps a repeated Init from subscribing twice.
        /// </summary>
        public void Init(IDialogOwner owner)
        {
            this.owner = owner;
            runningGraphs = new List<ObjectFlowGraph>();
            runningGraphParents = new List<CharacterGraphContainer>();
            unInstancedGraphs = new List<CharacterGraphContainer>();

            NodeCanvas.Framework.Graph.OnEditorSave -= OnEditorGraphSave;
            NodeCanvas.Framework.Graph.OnEditorSave += OnEditorGraphSave;
        }

        public bool DialogTopicOrGreetingExists(bool forceStartup)
        {
            using (checkIfDialogExistsMarker.Auto())
            {

                // Forcing happens before the throttle check, so queued graphs are started even
                // when the cached answer is returned.
                if (forceStartup)
                    ForceAllGraphsRunning(typeof(DialogFlowGraph));

                // The cached value holds for RPGBalance.Instance.lastHasDialogCheckTime seconds of
                // unscaled time: with a setting of 0.5 and a scan at 10.0, calls until 10.5 return
                // the stored result without scanning.
                if (lastHasDialogCheckTime + RPGBalance.Instance.lastHasDialogCheckTime > Time.unscaledTime)
                    return lastHasDialogCheckValue;

                foreach (ObjectFlowGraph g in runningGraphs)
                {
                    if ((g as DialogFlowGraph) == null)
                        continue;

                    foreach (DialogFlowNode n in g.GetCachedNodesOfType<DialogFlowNode>())
                        if (n is ITopicNode t && !(n is GoodbyeFlowNode) && t.GetTopicStatements().Count > 0)
                        {
                            lastHasDialogCheckTime = Time.unscaledTime;
                            lastHasDialogCheckValue = true;
                            return true;
                        }

                    // Greetings count when their conditions pass, whether or not they are auto
                    // greetings.
                    foreach (GreetingFlowNode dfn in g.GetCachedNodesOfType<GreetingFlowNode>())
                        if (dfn.PassesConditions())
                        {
                            lastHasDialogCheckTime = Time.unscaledTime;
                            lastHasDialogCheckValue = true;
                            return true;
                        }
                }
                lastHasDialogCheckTime = Time.unscaledTime;
                lastHasDialogCheckValue = false;
                return false;
            }
        }

        /// <summary>
        /// Collects each distinct icon sprite, in first-seen order, from the statements of every
        /// started dialog graph's ordered topics whose icon is flagged showInNameInteraction. Only
        /// started graphs are read unless forceStartup starts the queued ones first.
        /// </summary>
        public List<Sprite> GetTopicIcons(bool forceStartup)
        {
            if (forceStartup)
                ForceAllGraphsRunning(typeof(DialogFlowGraph));

            List<Sprite> icons = new List<Sprite>();

            foreach (ObjectFlowGraph g in runningGraphs)
                if (g is DialogFlowGraph dg)
                    foreach (TopicFlowNode t in dg.GetOrderedTopics())
                        foreach (Statement s in ((ITopicNode) t).GetTopicStatements())
                            if (s.icon != null && s.icon.showInNameInteraction && !icons.Contains(s.icon.icon))
                                icons.Add(s.icon.icon);
            return icons;
        }

        public bool DialogAutoGreetingExists()
        {
            using (checkIfGreetingExistsMarker.Auto())
            {

                // First pass starts only the queued dialog graphs that hold an auto greeting and
                // leaves the others queued.
                for (int i = 0; i < unInstancedGraphs.Count; i++)
                {
                    if (unInstancedGraphs[i].graph as DialogFlowGraph == null)
                        continue;
                    foreach (GreetingFlowNode dfn in unInstancedGraphs[i].graph.GetCachedNodesOfType<GreetingFlowNode>())
                        if (dfn.IsAutoDialog)
                        {
                            runningGraphs.Add(StartupInstance(unInstancedGraphs[i]));
                            runningGraphParents.Add(unInstancedGraphs[i]);
                            // After the removal, the next container shifts into slot i, so i--
                            // makes the loop look at it. The break leaves the node loop of the
                            // container that was just moved.
                            unInstancedGraphs.RemoveAt(i);
                            i--;
                            break;
                        }
                }

                // Second pass answers from started graphs: an auto greeting must also pass its
                // conditions.
                foreach (ObjectFlowGraph g in runningGraphs)
                {
                    if (g as DialogFlowGraph == null)
                        continue;

                    foreach (GreetingFlowNode gf in g.GetCachedNodesOfType<GreetingFlowNode>())
                        if (gf.IsAutoDialog && gf.PassesConditions())
                            return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Starts every queued container and moves it into the running lists. The waiting list is
        /// replaced only after the loop, so the foreach never changes the list it walks.
        /// </summary>
        public void ForceAllGraphsRunning(Type type)
        {
            foreach (CharacterGraphContainer g in unInstancedGraphs)
            {
                runningGraphs.Add(StartupInstance(g));
                runningGraphParents.Add(g);
            }

            if (unInstancedGraphs.Count > 0)
                unInstancedGraphs = new List<CharacterGraphContainer>();
        }

        public void AddGraphAssets(List<CharacterGraphContainer> graphs, string tag = null)
        {
            foreach (CharacterGraphContainer c in graphs)
                AddGraphAsset(c, tag);
        }

        /// <summary>
        /// Null containers, containers without a graph, and graphs already queued or running are
        /// ignored, so each graph asset has at most one entry. A copy made by Copy is stored and
        /// tagged, so the tag is set on that stored copy and not on the caller's container.
        /// </summary>
        public void AddGraphAsset(CharacterGraphContainer graph, string tag = null)
        {
            if (graph == null || graph.graph == null)
                return;
            if (runningGraphParents.Exists(g => g.graph == graph.graph) || 
                unInstancedGraphs.Exists(g => g.graph == graph.graph))
                return;
            CharacterGraphContainer c = (CharacterGraphContainer) graph.Copy();
            c.tag = tag;
            unInstancedGraphs.Add(c);
        }

        /// <summary>
        /// Both loops run backwards so that removals don't shift entries not yet visited. Queued
        /// matches are simply dropped. Started ones go through RemoveGraphAsset, which finds them
        /// by graph asset; that finds index i, since each asset appears only once.
        /// </summary>
        public void RemoveTaggedGraphAssets(string tag)
        {
            for (int i = unInstancedGraphs.Count - 1; i >= 0; i--)
                if (unInstancedGraphs[i].tag == tag)
                    unInstancedGraphs.RemoveAt(i);

            for (int i = runningGraphParents.Count - 1; i >= 0; i--)
                if (runningGraphParents[i].tag == tag)
                    RemoveGraphAsset(runningGraphParents[i]);
        }

        /// <summary>
        /// Only started graphs are shut down here. A matching container that is still waiting to
        /// start stays queued. The started copy is found by its graph asset, as AddGraphAsset judges
        /// duplicates, so the container that was added finds the copy stored for it.
        /// </summary>
        public void RemoveGraphAsset(CharacterGraphContainer graph)
        {
            // A container without a graph asset can match nothing, because AddGraphAsset never
            // stores one.
            if (graph.graph == null)
                return;
            int i = runningGraphParents.FindIndex(g => g.graph == graph.graph);
            if (i >= 0)
            {
                // The instance is stopped and pooled before its slot is removed from both lists.
                ShutdownInstance(runningGraphs[i]);
                runningGraphParents.RemoveAt(i);
                runningGraphs.RemoveAt(i);
            }
        }

#region Editor Stuff
        /// <summary>
        /// Matches are gathered first because RemoveGraphAsset edits runningGraphParents, which
        /// would otherwise be walked while it changes. Each match is shut down, the pool for its
        /// asset is cleared so later instances are built from the saved graph, and the container is
        /// queued again with its old tag. It stays queued until a start path runs.
        /// </summary>
        void OnEditorGraphSave(NodeCanvas.Framework.Graph graph)
        {
            List<CharacterGraphContainer> matches = new List<CharacterGraphContainer>();
            foreach (CharacterGraphContainer c in runningGraphParents)
                if (c.graph == graph)
                    matches.Add(c);

            foreach (CharacterGraphContainer c in matches)
            {
                Debug.Log("Reloading Graph Instances for graph " + c.graph.name);
                RemoveGraphAsset(c);
                GraphPool.Instance.ClearPool(c.graph);
                AddGraphAsset(c, c.tag);
            }
        }
#endregion

        /// <summary>
        /// Takes an instance from GraphPool, applies the container's variables, copies owner and
        /// player blackboard variables in when a player exists, and starts it on owner.Owner in
        /// manual update mode. A start that throws is logged and gives null; callers store that
        /// null as is, and ShutdownInstance skips it.
        /// </summary>
        ObjectFlowGraph StartupInstance(CharacterGraphContainer graph)
        {
            if (graph == null || graph.graph == null)
                return null;
            ObjectFlowGraph so = (ObjectFlowGraph) GraphPool.Instance.InstantiateGraph(graph.graph);
            so.name = graph.graph.name + " INSTANCE";
            graph.ApplyVariables(so);
            if (PlayerCharacter.instance != null)
                RaltadexFlowGraph.CopyVariablesToGraph(so.blackboard, owner.Blackboard, 
                    PlayerCharacter.instance.blackboard.blackboard);
            try
            {
                so.StartGraph(owner.Owner, null, Graph.UpdateMode.Manual);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to start graph " + graph.graph.name + "\n" + e.Message + "\n\n" + e.StackTrace);
                return null;
            }
            return so;
        }


        /// <summary>
        /// Shuts down each started instance and unhooks the editor-save handler.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < runningGraphs.Count; i++)
                ShutdownInstance(runningGraphs[i]);
            NodeCanvas.Framework.Graph.OnEditorSave -= OnEditorGraphSave;
        }

#region ImGUI Debugger
        /// <summary>
        /// Draws the queued graph names, then each started instance with its blackboard variables;
        /// a null variable value prints as nothing after the colon.
        /// </summary>
        public void ImGUIDebugger()
        {
            ImGui.Text("Uninstanced Graphs:");
            ImGui.Indent();
            foreach (CharacterGraphContainer c in unInstancedGraphs)
                ImGui.Text(c.graph.name);
            ImGui.Unindent();

            ImGui.Text("Running Graphs:");
            ImGui.Indent();
            foreach (ObjectFlowGraph c in runningGraphs)
            {
                ImGui.Text(c.name);
                ImGui.Indent();
                    foreach (KeyValuePair<string, Variable> e in c.blackboard.variables)
                        ImGui.Text(e.Key + ": " + e.Value.value?.ToString());
                ImGui.Unindent();
            }
            ImGui.Unindent();
        }
#endregion

        /// <summary>
        /// Stops the instance and hands it back to GraphPool for reuse, except while the world is
        /// quitting or reloading, when it is only stopped.
        /// </summary>
        void ShutdownInstance(ObjectFlowGraph graphInstance)
        {
            if (graphInstance == null)
                return;
            graphInstance.Stop(true);
            if (!WorldSingletonManager.IsQuittingOrReloading)
            {
                GraphPool.Instance.PoolGraph(graphInstance);
            }
        }
    }
}
