/*
 * Generic serializable holder pairing a FlowGraph with exposed variable overrides. ApplyVariables
 * writes each override into a graph's blackboard; Copy builds a container of the same runtime type
 * sharing the graph and list, and subclasses extend it.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Nodes
{
    [Serializable]
    public class GraphContainer<T> where T : FlowGraph
    {
        [SerializeField]
        public T graph;

        /// <summary>
        /// Skipped by Unity's serializer but saved by Odin.
        /// </summary>
        [NonSerialized]
        [OdinSerialize]
        public List<GraphVariable> exposedPublicValues = new List<GraphVariable>();

        public void ApplyVariables(T graph)
        {
            for (int i = 0; i < exposedPublicValues.Count; i++)
            {
                exposedPublicValues[i].ApplyVariable(graph);
            }
        }

        public virtual GraphContainer<T> Copy()
        {
            // Creating the runtime type lets subclass overrides cast the result; it needs a
            // parameterless constructor.
            GraphContainer<T> newObject = (GraphContainer<T>)Activator.CreateInstance(GetType());

            newObject.graph = graph;

            // Shared, not cloned: edits through either container show in both; null becomes an
            // empty list.
            if (exposedPublicValues != null)
                newObject.exposedPublicValues = exposedPublicValues;
            else
                newObject.exposedPublicValues = new List<GraphVariable>();

            return newObject;
        }

        [Serializable]
        public class GraphVariable
        {
            public string id;
            [OdinSerialize]
            public object value;
            public Type type;

            public GraphVariable(string id, Type type, object value)
            {
                this.id = id;
                this.type = type;
                this.value = value;
            }

            public void ApplyVariable(T graph)
            {
                Variable variable = graph.blackboard.GetVariable(id);
                // Unknown ids and type mismatches are skipped silently; the type must match
                // exactly.
                if (variable != null && variable.varType == type)
                {
                    variable.value = value;
                }
            }
        }
    }

    public class GraphContainerReadOnly : Attribute
    {
        public bool graphReadOnly;
        public bool exposedValuesReadOnly;
    }
}
