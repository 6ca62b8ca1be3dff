/*
 * Reuses instantiated graphs so they don't have to be created for every use. Instances are queued
 * per source asset, and the source's blackboard values are stored at first use. A pooled instance
 * gets these values back before it is handed out again. Graphs must come from InstantiateGraph or
 * Prewarm and must be stopped before PoolGraph will accept them.
 */
using UnityEngine;
using System.Collections.Generic;
using NodeCanvas.Framework;
using Unity.Profiling;

namespace Garrato.Dialog
{
    public class GraphPool : MonoBehaviourSingleton<GraphPool>
    {
        private static readonly ProfilerMarker graphInstantiationMarker = new ProfilerMarker("Graph Instantiation");

        [System.Serializable]
        public class PrewarmGraph
        {
            public Graph graphAsset;
            public int prewarmCount;
        }

        [SerializeField] PrewarmGraph[] prewardGraphs = null;

        /// <summary>
        /// Source asset to its queue of idle instances.
        /// </summary>
        Dictionary<Graph, Queue<Graph>> pooledGraphs = new Dictionary<Graph, Queue<Graph>>();
        /// <summary>
        /// Source asset to its variable values by name; reused instances are reset to these.
        /// </summary>
        Dictionary<Graph, Dictionary<string, object>> graphDefaults = new Dictionary<Graph, Dictionary<string, object>>();
        /// <summary>
        /// Instance to its source asset. Entries are never removed, so an instance can be pooled
        /// again after each reuse.
        /// </summary>
        Dictionary<Graph, Graph> unPooledGraphRefs = new Dictionary<Graph, Graph>();

        void Awake()
        {
            foreach (var prewarm in prewardGraphs)
            {
                Prewarm(prewarm.graphAsset, prewarm.prewarmCount);
            }
        }

        public Graph InstantiateGraph(Graph graph)
        {
            // Pooling can be turned off through GarratoMasterData. Every non-empty queue has
            // stored defaults, because both InstantiateGraph and Prewarm record them for the
            // source asset.
            if (!GarratoMasterData.Instance.disableGraphPool && pooledGraphs.ContainsKey(graph) && pooledGraphs[graph].Count > 0)
            {
                var pooledGraph = pooledGraphs[graph].Dequeue();
                WriteDefaults(pooledGraph, graphDefaults[graph]);
                return pooledGraph;
            }

            var newInstance = Instantiate(graph);
            unPooledGraphRefs[newInstance] = graph;

            if (!graphDefaults.ContainsKey(graph))
            {
                graphDefaults[graph] = ReadDefaults(graph);
            }

            return newInstance;
        }

        public void PoolGraph(Graph graph)
        {
            // A running graph is refused, so a live instance can't be handed out again.
            if (graph.isRunning)
            {
                Debug.LogError("Trying to pool graph that hasn't been stopped");
                return;
            }

            if (!unPooledGraphRefs.ContainsKey(graph))
            {
                Debug.LogError("Trying to pool graph that hasn't been instantiated via GraphPool.InstantiateGraph()");
                return;
            }

            var orig = unPooledGraphRefs[graph];

            if (!pooledGraphs.ContainsKey(orig))
            {
                pooledGraphs[orig] = new Queue<Graph>();
            }
            pooledGraphs[orig].Enqueue(graph);
            Debug.Log("GraphPool: Runtime pooling " + graph.name);
        }

        /// <summary>
        /// Destroys only idle queued instances; instances in use are not affected.
        /// </summary>
        public void ClearPool()
        {
            foreach (var pools in pooledGraphs)
            {
                foreach (var graph in pools.Value)
                {
                    Destroy(graph);
                }
            }
            pooledGraphs = new Dictionary<Graph, Queue<Graph>>();
        }

        /// <summary>
        /// The key is the source asset, not an instance.
        /// </summary>
        public void ClearPool(Graph graph)
        {
            if (pooledGraphs.ContainsKey(graph))
            {
                foreach (var poolGraph in pooledGraphs[graph])
                {
                    Destroy(poolGraph);
                }
                pooledGraphs.Remove(graph);
            }
        }

        /// <summary>
        /// Creates count instances up front and queues them as idle.
        /// </summary>
        public void Prewarm(Graph graph, int count)
        {
            if (!pooledGraphs.ContainsKey(graph))
            {
                pooledGraphs[graph] = new Queue<Graph>();
            }

            for (int i = 0; i < count; i++)
            {
                var newInstance = Instantiate(graph);
                unPooledGraphRefs[newInstance] = graph;
                pooledGraphs[graph].Enqueue(newInstance);
            }

            if (!graphDefaults.ContainsKey(graph))
            {
                graphDefaults[graph] = ReadDefaults(graph);
            }
        }

        /// <summary>
        /// Reads the source asset's local blackboard, which holds the starting value of each
        /// variable.
        /// </summary>
        Dictionary<string, object> ReadDefaults(Graph graph)
        {
            var defaults = new Dictionary<string, object>();

            foreach (var kv in graph.localBlackboard.variables)
            {
                defaults.Add(kv.Key, kv.Value.value);
            }

            return defaults;
        }

        void WriteDefaults(Graph graph, Dictionary<string, object> defaults)
        {
            foreach (var kv in defaults)
            {
                graph.localBlackboard.SetVariableValue(kv.Key, kv.Value);
            }
        }
    }
}
