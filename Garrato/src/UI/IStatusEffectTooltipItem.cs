/*
 * Maps leveled status effects to their tooltip strings.
 */
using System.Collections.Generic;

namespace Garrato.UI
{
    public interface IStatusEffectTooltipItem
    {
        Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips();
    }
}
