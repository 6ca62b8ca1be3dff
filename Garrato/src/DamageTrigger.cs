/*
 * Applies damage, status effects and knockback to characters that enter a trigger collider. Each
 * entry is filtered by ownership, by friendly fire and by a per-character redamage cooldown.
 * Damage is then taken from the inspector value or from a leveled curve. That curve uses the level
 * set through ILeveledComponent or the nearest map cell's level. The damage is applied with a
 * DamageContext that names the single owner as attacker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class DamageTrigger : MonoBehaviour, IOwnable, ILeveledComponent
    {
        /// <summary>
        /// When true, each hit replaces damage with the leveled value and also enables
        /// leveledStatusEffects.
        /// </summary>
        public bool applyLeveledDamage;
        public LeveledFloat leveledDamage;
        public float damage;
        public DamageForm damageForm;

        public bool damageOwners;
        /// <summary>
        /// Off by default, so each character is hit once for as long as this component lives.
        /// </summary>
        public bool allowRedamage = false;
        public bool friendlyFire = true;
        public bool friendlyFireNPC = false;
        public float redamageTimer = 2f;
        public bool positionalDamage = false;

        [Header("Status Effects")]
        public List<LeveledStatusEffect> statusEffects;

        [Header("Status Effects")]
        public List<LeveledLeveledStatusEffect> leveledStatusEffects;


        [Header("Knockback")]
        public bool enableKockback;
        public float knockbackForce;
        public float knockbackHeight;

        OwnedObject IOwnable.OwnedObject   => ownedObject;
        private OwnedObject ownedObject = new OwnedObject();
        /// <summary>
        /// Time.time of each character's last accepted hit.
        /// </summary>
        Dictionary<CharacterBase, float> hitCharacters = new Dictionary<CharacterBase, float>();


        /// <summary>
        /// -1 means no level was set, so the nearest map cell's level is used instead.
        /// </summary>
        float level = -1;
        void ILeveledComponent.SetLevel(float level)
        {
            this.level = level;
        }

        private void OnTriggerEnter(Collider other)
        {
            CharacterBase character = other.GetComponentInParent<CharacterBase>();
            if (character != null)
            {
                if (!damageOwners && ownedObject.IsOwnedBy(character))
                    return;

                // Skips the hit only when the single owner is an NPC, friendlyFire and
                // friendlyFireNPC are both off, and the target is the owner's direct ally;
                // triggers owned by other characters pass this test.
                if(ownedObject.GetSingleOwner() != null && !friendlyFire && ownedObject.GetSingleOwner().Relationships.AreDirectAllies(character) && !friendlyFireNPC && ownedObject.GetSingleOwner() is NonPlayerCharacter)
                    return;

                if(hitCharacters.TryGetValue(character, out float time))
                {
                    // Example: after a hit at 10 s with redamageTimer 2, the trigger is blocked
                    // until 12 s; at 12.5 s it lands again if allowRedamage is on.
                    if (time + redamageTimer > Time.time || !allowRedamage)
                        return;
                }

                // Recorded before damage is worked out, so a hit that does zero damage still
                // starts the cooldown.
                hitCharacters[character] = Time.time;

                if(applyLeveledDamage)
                {
                    // The result is written into the damage field, so it also replaces the
                    // inspector value seen by later hits.
                    if (level == -1)
                        damage = leveledDamage.GetValue(WorldManager.instance.currentMap.GetClosestCellByGlobalPosition(transform.position).cellSettings.level);
                    else
                        damage = leveledDamage.GetValue(level);
                }

                if (damage > 0)
                {
                    if(positionalDamage)
                    {
                        // Passes the trigger's position as the hit point.
                        character.Stats.DamagePoint(damage, transform.position, new DamageContext(character, ownedObject.GetSingleOwner(), damageForm));
                    } else
                    {
                        character.Stats.Damage(damage, new DamageContext(character, ownedObject.GetSingleOwner(), damageForm));
                    }
                    
                }

                // Plain status effects apply whether or not leveled damage is on.
                if (statusEffects.Count > 0)
                {
                    character.ApplyEffects(statusEffects, ownedObject.GetSingleOwner());
                }

                if (leveledStatusEffects.Count > 0 && applyLeveledDamage)
                {
                    float effectLevel = level == -1 ? WorldManager.instance.currentMap.GetClosestCellByGlobalPosition(transform.position).cellSettings.level : level;
                    foreach(var e in leveledStatusEffects)
                    {
                        // Uses the same level as the leveled damage above.
                        character.ApplyEffect(e.GetLeveledStatusEffect(effectLevel), ownedObject.GetSingleOwner());
                    }
                }

                if (enableKockback)
                {
                    // Points from the trigger toward the character, lifted by knockbackHeight.
                    // Example: 3 units away on x with height 1 gives (3,1,0) normalized, about
                    // (0.95, 0.32, 0).
                    Vector3 dir = (character.transform.position - transform.position + new Vector3(0,knockbackHeight,0)).normalized;
                    // A character without a Navigator gets no knockback.
                    character.Navigator?.Knockback(dir, knockbackForce);
                }
            }
        }
    }
}
