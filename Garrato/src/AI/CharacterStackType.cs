/*
 * Names three kinds of character stack: idle, background and override.
 */
namespace Garrato.AI
{
    public enum CharacterStackType
    {
        Idle,
        Background,
        Override
    }
}
