/*
 * Gives an avatar access to its owner's blackboard, character data, looks and equipped slots.
 */
using NodeCanvas.Framework;

namespace Garrato.Avatar
{
    public interface ICharacterAvatarOwner
    {
        BlackboardWrapper Blackboard { get; }
        CharacterData CharacterData { get; }
        CharacterLooks CharacterLooks { get; }
        CharacterEquippedSlots EquippedSlots { get; }
    }
}
