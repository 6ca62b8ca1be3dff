/*
 * Attack contract for an item, with hard or normal attacks, plus aim start and end.
 */
namespace Garrato.Animation
{
    public interface IAttackingItem
    {
        bool AllowAttack(bool hardAttack);
        void AttackTrigger(bool hardAttack);
        void AimStart();
        void AimEnd(bool attackSuccess);
    }
}
