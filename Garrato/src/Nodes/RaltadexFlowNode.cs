using System;
using System.Collections.Generic;
using FlowCanvas;
using NodeCanvas.Framework;
using UnityEngine;

namespace Garrato.Nodes
{
    /// <summary>
    /// Base of the game's flow nodes. Adds port rows (an input and an output drawn side by side),
    /// a short label that replaces the title when set, parent graph lookups and error reporting.
    /// </summary>
    [Serializable]
    public abstract class RaltadexFlowNode : FlowNode
    {
        /// <summary>
        /// One line of the node: an input port on the left and an output port on the right, either
        /// of which may be null.
        /// </summary>
        public class PortRow
        {
            public Port input;
            public Port output;
            /// <summary>
            /// Drawn between the two ports (editor only), for example a condition's inspector.
            /// </summary>
            public Action content;
            public bool hideInputLabels;
            public bool hideOutputLabels;
            public bool hideInputIcons;
            public bool hideOutputIcons;
            /// <summary>
            /// Draws the row in the node's header line instead of below it.
            /// </summary>
            public bool goToTop;

            public PortRow()
            {
            }

            public PortRow(Port input, Port output, bool hideLabels = false, bool hideIcons = false, bool goToTop = false)
            {
                this.input = input;
                this.output = output;
                if (hideLabels)
                    HideAllLabels();
                if (hideIcons)
                    HideAllIcons();
                this.goToTop = goToTop;
            }

            public void HideAllLabels()
            {
                hideInputLabels = true;
                hideOutputLabels = true;
            }

            public void HideAllIcons()
            {
                hideInputIcons = true;
                hideOutputIcons = true;
            }
        }

        [NonSerialized]
        List<PortRow> portRows;

        /// <summary>
        /// Null when the node lays its ports out the default way (StartPortRows was not called).
        /// Ports not placed in any row are drawn after the rows.
        /// </summary>
        public List<PortRow> PortRows => portRows;

        /// <summary>
        /// When not null, the node is drawn compactly with this text instead of its title.
        /// </summary>
        public virtual string SimpleLabel => null;

        /// <summary>
        /// Begins the row layout for this registration pass; call at the start of RegisterPorts,
        /// since ports are registered again whenever they are gathered.
        /// </summary>
        protected void StartPortRows()
        {
            portRows = new List<PortRow>();
        }

        protected PortRow AddPortRow(PortRow row)
        {
            if (row == null)
                return null;
            if (portRows == null)
                StartPortRows();
            portRows.Add(row);
            return row;
        }

        protected PortRow AddPortRow(Port input, Port output = null)
        {
            return AddPortRow(new PortRow(input, output));
        }

        /// <summary>
        /// Walks up parentGraph and returns the nearest enclosing graph of type T, the graph itself
        /// included, or null.
        /// </summary>
        public static T GetParentGraphOfType<T>(Graph graph) where T : Graph
        {
            while (graph != null)
            {
                if (graph is T result)
                    return result;
                graph = graph.parentGraph;
            }
            return null;
        }

        protected void SetStatus(Status newStatus)
        {
            status = newStatus;
        }

        /// <summary>
        /// Reports a setup problem found while validating the node (a warning, the node still runs).
        /// </summary>
        protected void LogValidation(string message)
        {
            Debug.LogWarning(string.Format("[{0}] {1}: {2}", graph != null ? graph.name : "No Graph", name, message));
        }

        /// <summary>
        /// Logs the message with the node and graph names and marks the node as failed.
        /// </summary>
        protected void Error(string message)
        {
            status = Status.Error;
            Debug.LogError(string.Format("[{0}] {1}: {2}", graph != null ? graph.name : "No Graph", name, message));
        }
    }
}
