using Garrato.Dialog;
using System.Collections.Generic;

namespace Garrato.Dialog.Nodes
{
    //Only provide the required setup for dialog.
    public interface ITopicNode
    {
        /// <summary>
        /// Sets topic order; SelectTopicIndex takes an index into GetTopicStatements.
        /// </summary>
        int Importance { get; }
        string TopicTag { get; }

        List<Statement> GetTopicStatements();

        void SelectTopicIndex(int index);
    }
}
