/*
 * Gives the color used to show an item in a quickslot.
 */
using UnityEngine;

namespace Garrato.UI
{
    public interface IQuickslotColored
    {
        Color QuickslotColor { get;}
    }
}
