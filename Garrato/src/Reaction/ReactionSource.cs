using System.Collections.Generic;

namespace Garrato.Reaction
{
    /// <summary>
    /// Reacts with a reactor only if they share at least one reaction type.
    /// </summary>
    public class ReactionSource
    {
        protected List<ReactionType> types;

        /// <summary>
        /// Have this reaction source "react" with another reaction reactor.
        /// </summary>
        /// <param name="reactor">The reactor to react with.</param>
        /// <param name="data">The context for the reaction.</param>
        /// <returns>If the reaction was successful.</returns>
        public bool ReactWith(IReactionReactor reactor, ReactionData data)
        {
            bool canReact = false;

            ReactionType[] supportedTypes = reactor.GetSupportedTypes();

            // One shared type is enough; the reactor is notified once, however many types match.
            for (int i = 0; i < supportedTypes.Length; i++)
            {
                if (types.Contains(supportedTypes[i]))
                {
                    canReact = true;
                    break;
                }
            }

            if (!canReact) return false;

            // Agree to react
            reactor.OnReaction(this, data);

            // Signal a successful reaction
            return true;
        }
    }
}
