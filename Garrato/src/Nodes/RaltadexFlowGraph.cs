using System.Collections.Generic;
using System.Linq;
using FlowCanvas;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    /// <summary>
    /// Base of the game's flow graphs. A graph works on copies of the variables of the character
    /// that owns it and of the player: an owner variable "x" appears in the graph as "x*", a player
    /// variable "x" as "Player.x". CopyVariablesToGraph fills the copies in before the graph runs,
    /// and CopyVariablesToCharacters writes them back when it is done.
    /// </summary>
    public class RaltadexFlowGraph : FlowGraph
    {
        public const string OwnerVariableSuffix = "*";
        public const string PlayerVariablePrefix = "Player.";

        /// <summary>
        /// Writes every variable of the owner and player blackboards into the graph blackboard under
        /// its copy name, adding the variables the graph does not have yet. Either source may be
        /// null.
        /// </summary>
        public static void CopyVariablesToGraph(IBlackboard graphBlackboard, IBlackboard ownerBlackboard, IBlackboard playerBlackboard)
        {
            if (graphBlackboard == null)
                return;

            if (ownerBlackboard != null && ownerBlackboard != graphBlackboard)
            {
                foreach (Variable variable in ownerBlackboard.variables.Values.ToList())
                    CopyVariable(variable, graphBlackboard, variable.name + OwnerVariableSuffix);
            }

            if (playerBlackboard != null && playerBlackboard != graphBlackboard)
            {
                foreach (Variable variable in playerBlackboard.variables.Values.ToList())
                    CopyVariable(variable, graphBlackboard, PlayerVariablePrefix + variable.name);
            }
        }

        /// <summary>
        /// Writes the graph's owner copies ("x*") back to the owner blackboard and its player copies
        /// ("Player.x") back to the player blackboard. Other graph variables stay in the graph.
        /// </summary>
        public static void CopyVariablesToCharacters(IBlackboard graphBlackboard, IBlackboard ownerBlackboard, IBlackboard playerBlackboard)
        {
            if (graphBlackboard == null)
                return;

            foreach (KeyValuePair<string, Variable> pair in graphBlackboard.variables.ToList())
            {
                string name = pair.Key;
                if (name.StartsWith(PlayerVariablePrefix))
                {
                    if (playerBlackboard != null && name.Length > PlayerVariablePrefix.Length)
                        CopyVariable(pair.Value, playerBlackboard, name.Substring(PlayerVariablePrefix.Length));
                }
                else if (name.EndsWith(OwnerVariableSuffix))
                {
                    if (ownerBlackboard != null && name.Length > OwnerVariableSuffix.Length)
                        CopyVariable(pair.Value, ownerBlackboard, name.Substring(0, name.Length - OwnerVariableSuffix.Length));
                }
            }
        }

        /// <summary>
        /// Sets the target variable to the source's value, creating it with the source's type when
        /// it is missing or of another type.
        /// </summary>
        static void CopyVariable(Variable source, IBlackboard target, string targetName)
        {
            if (target.variables.TryGetValue(targetName, out Variable existing) && existing.varType == source.varType)
            {
                existing.value = source.value;
                return;
            }

            Variable created = target.AddVariable(targetName, source.varType);
            created.value = source.value;
        }
    }
}
