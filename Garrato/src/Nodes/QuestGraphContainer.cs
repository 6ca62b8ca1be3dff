/*
 * Graph container for QuestFlowGraph with no extra fields or Copy override.
 */
using Garrato.Dialog;
using System;

namespace Garrato.Nodes
{
    [Serializable]
    public class QuestGraphContainer : GraphContainer<QuestFlowGraph>
    {
    }
}
