namespace Garrato.UI
{
    /// <summary>
    /// Home of what the character creation screens share (the screens themselves are
    /// CharacterCreateUILayer and its panels). PlayerCreationSelection imports it statically; it
    /// currently needs nothing from it.
    /// </summary>
    public static class CharacterCreationUI
    {
    }
}
