/*
 * Weapon classes from heavy to fine, plus unarmed; heavyweapon is the default.
 */
namespace Garrato.Item
{
    public enum BladeType
    {
        heavyweapon, lightweapon, fineweapon, unarmed
    }
}
