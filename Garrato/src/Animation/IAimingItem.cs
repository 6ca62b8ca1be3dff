/*
 * Aim lifecycle for an item: a permission check, start, end with a success flag, a speed
 * multiplier and an attack trigger.
 */
namespace Garrato.Animation
{
    public interface IAimingItem
    {
        void AimStart();
        void AimEnd(bool attackSuccess);
        bool AllowAim();
        float AimSpeedMultiplier { get; }
        void AttackTrigger();
    }
}
