using System;
using System.Collections.Generic;
using Garrato.Nodes;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Flow graph run for a game object or character (by GraphComponent and LazyGraphRunner), and
    /// base of the dialog graphs.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Object Flow Graph")]
    public class ObjectFlowGraph : RaltadexFlowGraph
    {
        [NonSerialized]
        Dictionary<Type, Array> cachedNodesOfType;

        /// <summary>
        /// The nodes of type T, looked up once per type and then kept, since a graph's nodes do not
        /// change at runtime. In the editor the list is built on every call so edits show up.
        /// </summary>
        public T[] GetCachedNodesOfType<T>() where T : class
        {
            if (!Application.isEditor && cachedNodesOfType != null && cachedNodesOfType.TryGetValue(typeof(T), out Array cached))
                return (T[])cached;

            T[] nodes = GetAllNodesOfType<T>().ToArray();

            if (cachedNodesOfType == null)
                cachedNodesOfType = new Dictionary<Type, Array>();
            cachedNodesOfType[typeof(T)] = nodes;
            return nodes;
        }
    }
}
