/*
 * Provides an icon and a count, with a flag for showing the count.
 */
using UnityEngine;

namespace Garrato.UI
{
    public interface IItemCountItem
    {
        bool ShowItemCount { get; }
        int GetItemCount();
        Sprite GetIcon();
    }
}
