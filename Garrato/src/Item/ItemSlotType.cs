/*
 * Equipment slots, with None = 0 as the default; rings and amulets each get two slots, as left and
 * right or as 1 and 2.
 */
namespace Garrato.Item
{
    public enum ItemSlotType
    {
        None,
        AltWeapon,
        Weapon,
        HeadArmor,
        ChestArmor,
        LegsArmor,
        FeetArmor,
        HandArmor,
        ChestClothing,
        LegsClothing,
        FeetClothing,
        Other,
        Cloak,
        LeftHandRing,
        RightHandRing,
        Arrow,
        Lockpick,
        Backpack,
        Amulet1,
        Amulet2,
        Mask
    }
}
