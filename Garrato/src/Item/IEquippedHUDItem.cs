/*
 * HUD data for an equipped item: remaining and total cooldown, a settable cooldown-failure
 * callback and a visibility flag.
 */
using System;

namespace Garrato.Item
{
    public interface IEquippedHUDItem
    {
        float CooldownRemainingDuration { get; }
        float TotalCooldownDuration { get; }
        Action OnFailDueToCooldown { get; set; }
        bool ShowInHud { get; }
    }
}
