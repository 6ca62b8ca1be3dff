/*
 * Controls a melee weapon trail around attacks. The trail starts off. It turns on when an aim or
 * hold ends in a successful attack, or when an attack starts in the QuickAttacking state, and
 * turns off again when the attack completes.
 */
using Garrato.Animation;
using UnityEngine;

namespace Garrato.Item
{
    public class MeleeweaponTrailItemEvent : SimpleHandItemComponent
    {
        [SerializeField] private MeleeWeaponTrail meleeWeaponTrail;

        void Start()
        {
            if (meleeWeaponTrail != null)
            {
                meleeWeaponTrail.enabled = false;
            }
        }

        protected override void OnAimEnd(bool attackSuccess)
        {
            if (attackSuccess && meleeWeaponTrail != null)
            {
                meleeWeaponTrail.enabled = true;
            }
        }

        protected override void OnAttackComplete()
        {
            if (meleeWeaponTrail != null)
            {
                meleeWeaponTrail.enabled = false;
            }
        }

        protected override void OnAttackStart()
        {
            if (handStateHandler.state == ItemHandStateHandler.State.QuickAttacking && meleeWeaponTrail != null)
            {
                meleeWeaponTrail.enabled = true;
            }
        }
    }
}
