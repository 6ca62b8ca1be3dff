// Stand-in for the editor's combat content of the race rig: the item hooks sheathed weapons hang on.
using Garrato.Item;
using UnityEngine;

namespace Garrato.Player
{
    public static partial class GameContent
    {
        // The rig's item hooks: a bone for each hook, named as the hook, under the root bone.
        static void ItemHooks(Transform root)
        {
            foreach (ItemHook hook in System.Enum.GetValues(typeof(ItemHook)))
                new GameObject(hook.ToString()).transform.SetParent(root, false);
        }
    }
}
