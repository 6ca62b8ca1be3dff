/*
 * Runs a set of flow graphs on this object and saves their shared blackboard. Each authored graph
 * is cloned, given its container's variables and started against a single blackboard. The
 * blackboard is built before the graphs start, either empty or restored from the save. Only
 * blackboard values are saved; the graph instances themselves are not.
 */
using Garrato.Nodes;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class GraphComponent : SerializedMonoBehaviour, IComponentSaver
    {
        [SerializeField]
        List<ObjectFlowGraphContainer> graphs = new List<ObjectFlowGraphContainer>();

        BlackboardWrapper blackboard;
        List<ObjectFlowGraph> graphInstances = new List<ObjectFlowGraph>();

        /// <summary>
        /// Instantiate clones the graph asset, so starting and running it never changes the shared
        /// asset. Each call adds new instances to graphInstances.
        /// </summary>
        private void RunGraphs()
        {
            foreach (var item in graphs)
            {
                ObjectFlowGraph graph = item.graph;
                graph = Instantiate(graph);
                item.ApplyVariables(graph);
                graph.StartGraph(this, blackboard.blackboard, Graph.UpdateMode.NormalUpdate);

                graphInstances.Add(graph);
            }
        }

        void IComponentSaver.Init()
        {

        }

        void IComponentSaver.CreateState()
        {
            blackboard = new BlackboardWrapper();
            RunGraphs();
        }

        void IComponentSaver.LoadState(ComponentState saveData, SaveReason reason)
        {
            // The blackboard must exist before RunGraphs, which passes it to every graph.
            blackboard = new BlackboardWrapper();
            if (saveData.basicdata != null)
            {
                blackboard.LoadState((Dictionary<string, BlackboardWrapper.BlackboardValueState>)saveData.basicdata);
            }
            RunGraphs();
        }

        ComponentState IComponentSaver.SaveState(SaveReason reason)
        {

            ComponentState state = new ComponentState();
            // Saves null when no state was ever created or loaded; LoadState then starts with an
            // empty blackboard.
            state.basicdata = blackboard == null ? null : blackboard.SaveState();

            return state;
        }

        float IComponentSaver.GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }
    }
}
