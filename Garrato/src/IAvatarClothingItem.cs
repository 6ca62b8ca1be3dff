/*
 * Lets an item supply the clothing asset used by an avatar.
 */
using Garrato.Avatar;

namespace Garrato
{
    public interface IAvatarClothingItem
    {
        ClothingAsset GetClothingAsset();
    }
}
