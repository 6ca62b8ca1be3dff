/*
 * Returns tooltip entries as tuples of sprite, color and text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public interface ISimpleIconTooltipItem
    {
        List<(Sprite, Color, string)> GetSimpleIconTooltips();
    }
}
