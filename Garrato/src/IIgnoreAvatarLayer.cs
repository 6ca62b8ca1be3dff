namespace Garrato
{
    /// <summary>
    /// Marks a component on a character's object whose colliders keep their own layer when the
    /// character's objects are moved to the avatar layer (triggers such as CharacterOverlap).
    /// </summary>
    public interface IIgnoreAvatarLayer
    {
    }
}
