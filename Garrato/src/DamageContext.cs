/*
 * Carries the details of one hit to the damage code: who hit whom, where, the damage form and
 * type, and per-hit switches for critical hits, blocking, parrying, blood and bounty. The
 * constructors fill attackerPosition from the attacker or, failing that, the victim. The position
 * properties fall back along the same chain.
 */
using UnityEngine;

namespace Garrato
{
    public class DamageContext
    {
        public CharacterBase attacker;
        public CharacterBase victim;
        public Vector3 damagePosition;
        public Vector3 attackerPosition;
        /// <summary>
        /// Read from RPGBalance.Instance on every construction, so that instance must exist before
        /// any DamageContext is created.
        /// </summary>
        public float criticalHitChanceMultiplier = RPGBalance.Instance.defaultCriticalHitChanceMultiplier;
        public float criticalHitDamageMultiplier = 1.5f;
        public bool allowStealthHit = true;
        public Item.HandItem attackingItem;
        public bool disableBlood;
        public bool isProjectile;
        public bool disableBounty;
        public DamageForm damageForm = DamageForm.physical;
        public DamageType damageType;
        public Audio.MaterialSound materialSound;
        public bool allowBlock;
        public bool allowParry;
        public bool wasCriticalHit;

        public DamageContext() {}

        public DamageContext(CharacterBase victim, DamageForm damageForm = DamageForm.physical)
        {
            this.victim = victim;
            this.damageForm = damageForm;
            // There is no attacker in this overload, so the victim's own position stands in.
            if (victim != null && victim.transform != null)
                attackerPosition = victim.transform.position;
        }

        public DamageContext(CharacterBase victim, Vector3 damageOrigin, DamageForm damageForm = DamageForm.physical)
        {
            this.victim = victim;
            this.attackerPosition = damageOrigin;
            this.damageForm = damageForm;
        }
        public DamageContext(CharacterBase victim, CharacterBase attacker, DamageForm damageForm = DamageForm.physical)
        {
            this.victim = victim;
            this.attacker = attacker;
            this.damageForm = damageForm;
            if (attacker != null && attacker.transform != null)
            {
                attackerPosition = attacker.transform.position;
            }
            else if(victim != null && victim.transform != null)
            {
                attackerPosition = victim.transform.position;
            }
        }
        public Vector3 DamagePosition
        {
            get
            {
                // Vector3.zero counts as unset, so a hit exactly at the world origin falls back to
                // the attacker, then the victim, then zero.
                if (damagePosition != Vector3.zero)
                    return damagePosition;

                return attacker?.transform?.position ?? victim?.transform.position ?? Vector3.zero;
            }
        }

        public Vector3 AttackerPosition
        {
            get
            {
                // Uses the same zero-means-unset rule as DamagePosition.
                if (attackerPosition != Vector3.zero)
                    return attackerPosition;

                return attacker?.transform?.position ?? victim?.transform.position ?? Vector3.zero;
            }
        }

        public void DisableCriticalHit()
        {
            // Uses -1 on the chance multiplier as the marker; no separate flag is kept.
            criticalHitChanceMultiplier = -1f;
        }

        public bool ContainsFormFlags(DamageFormFlags flag)
        {  
            // Tests the single damageForm against a set of flags. Example: flags physical|magic
            // with form magic match on the third test, while form effect returns false. Any other
            // form returns false.
            if(damageForm == DamageForm.physical && flag.HasFlag(DamageFormFlags.physical))
                return true;

            if (damageForm == DamageForm.effect && flag.HasFlag(DamageFormFlags.effect))
                return true;

            if (damageForm == DamageForm.magic && flag.HasFlag(DamageFormFlags.magic))
                return true;

            return false;
        }
    }
}
