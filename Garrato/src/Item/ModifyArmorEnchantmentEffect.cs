/*
 * Declares a class with no members or base type, so it holds no behavior.
 */
using UnityEngine;

namespace Garrato.Item
{
    public class ModifyArmorEnchantmentEffect
    {
    }
}
