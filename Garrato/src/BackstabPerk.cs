/*
 * Registers a damage-out modifier that multiplies melee damage when the attacker stands within a
 * set arc behind the victim. Register and Unregister must get the same character, so the same
 * handler is removed.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato {
    [CreateAssetMenu(menuName = "Garrato/Perks/Specific Perks/Backstab")]
    public class BackstabPerk : Perk {
        public float backAngle;
        public float damageMultiplier;
        
        public override void RegisterPerk(CharacterBase character) {
            character.Stats.ModifyDamageOut.RegisterMod(OnDamageOut);
        }

        public override void UnregisterPerk(CharacterBase character) {
            character.Stats.ModifyDamageOut.UnregisterMod(OnDamageOut);
        }

        private float OnDamageOut(float damage, DamageContext context) {
            if (context.victim == null) return damage;
            
            if (context.attackingItem == null || !(context.attackingItem is MeleeItem))
                return damage;

            Transform attackerTransform = context.attacker.Transform;

            // The direction from attacker to victim matches the victim's facing when the attacker
            // is behind, so the dot is near 1 there and near -1 head-on.
            float currentDot = Vector3.Dot((context.victim.transform.position - context.attacker.transform.position).normalized, context.victim.transform.forward);
            
            // The dot is remapped from -1..1 onto 0..1 and compared with 1 - backAngle/180. With
            // backAngle 60 the threshold is 0.667, so the dot must exceed 0.333.
            if (((currentDot + 1) / 2) > (1 - backAngle / 180)) {
                Debug.Log("Backstab Damage Applied!");
                damage *= damageMultiplier;
            }
            
            return damage;
        }
    }
}
