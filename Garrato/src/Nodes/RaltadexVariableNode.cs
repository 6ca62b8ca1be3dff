using System;

namespace Garrato.Nodes
{
    /// <summary>
    /// Base of nodes that only provide values: no flow ports, drawn compactly with their name.
    /// </summary>
    [Serializable]
    public abstract class RaltadexVariableNode : RaltadexFlowNode
    {
        public override string SimpleLabel => name;
    }
}
