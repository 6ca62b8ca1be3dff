/*
 * Reaction kinds with fixed values; any is zero, the default.
 */
namespace Garrato.Reaction
{
    public enum ReactionType
    {
        any = 0,
        fire = 1,
        ice = 2,
        heat = 3,
        cold = 4,
        melee = 5,
        basicdamage = 6,
    }
}
