/*
 * Base for dialogue flow nodes. It gives lazy access to the enclosing `DialogFlowGraph` and a test
 * for whether a flow output is wired.
 */
using Garrato.Nodes;
using FlowCanvas;
using NodeCanvas.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Garrato.Dialog.Nodes
{
    public abstract class DialogFlowNode : RaltadexFlowNode
    {
        DialogFlowGraph _graph;
        public DialogFlowGraph Graph
        {
            get
            {
                // The lookup is cached only once it succeeds; a null result is retried on every
                // access.
                if (_graph == null)
                {
                    _graph = GetParentGraphOfType<DialogFlowGraph>(graph);
                }
                return _graph;
            }
        }

        public bool HasConnections(FlowOutput output)
        {
            List<BinderConnection> connections = output.GetPortConnections().ToList();
            return connections.Count != 0;
        }
    }

}
