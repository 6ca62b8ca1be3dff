/*
 * Declares which reaction types it supports and receives reactions with their source and data.
 */
namespace Garrato.Reaction
{
    public interface IReactionReactor
    {
        ReactionType[] GetSupportedTypes();
        void OnReaction(ReactionSource source, ReactionData data);
    }
}
