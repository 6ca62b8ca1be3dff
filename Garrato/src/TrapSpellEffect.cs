/*
 * Places a trap prefab and configures its TrapComponent with leveled trigger spells and status
 * effects, trigger prefabs and whether it damages the caster. A hand attack casts a ray from the
 * owner's right-hand bone along the aim direction. The ray reaches up to 3 units against static
 * layers, and the trap is placed at the hit point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TrapSpellEffect : SpellEffect
    {
        [SerializeField]
        [Tooltip("Prefab requires a Trap Component")]
        protected GameObject trapPrefab;
        
        [SerializeField]
        protected List<LeveledLeveledSpellData> triggerSpells;

        [SerializeField]
        protected List<GameObject> triggerPrefabs;

        [SerializeField]
        protected List<LeveledLeveledStatusEffect> triggerStatusEffects;

        [SerializeField]
        protected bool damageCaster;

        [SerializeField]
        protected bool applyStatusEffectForColor = true;

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
            // Position and owner are applied before the component check; when there is no
            // TrapComponent, an error is logged and configuration stops.
            var obj = GameObject.Instantiate(trapPrefab);
            var trap = obj.GetComponent<TrapComponent>();
            obj.transform.position = position;

            OwnedObject.ApplyOwnerTo(Owner, obj);

            if (trap == null)
            {
                Debug.LogError("Spell " + spellData.name + " requires a trap component");
                return;
            }

            trap.damageOwner = damageCaster;

            trap.triggerSpells = new List<LeveledSpellData>();

            foreach (var spell in triggerSpells)
            {
                // Level is rounded to an int with Mathf.RoundToInt, which rounds halves to even:
                // 2.5 becomes 2 and 3.5 becomes 4.
                trap.triggerSpells.Add(spell.GetLeveledSpell(Mathf.RoundToInt(Level)));
            }

            trap.triggerStatusEffects = new List<LeveledStatusEffect>();

            foreach (var effect in triggerStatusEffects)
            {
                trap.triggerStatusEffects.Add(effect.GetLeveledStatusEffect(Mathf.RoundToInt(Level)));
            }

            // The trap is tinted from the first trigger status effect only, and only when at least
            // one is configured.
            if (applyStatusEffectForColor && triggerStatusEffects.Count > 0)
            {
                ColorApplier.Apply(trap.triggerStatusEffects[0], obj);
            }

            // The trap receives this effect's own list reference, not a copy.
            trap.triggerPrefabs = triggerPrefabs;
        }


        public override void OnHandAttack(bool isHardAttack)
        {
            Vector3 start = Owner.avatar.FindBoneFromList("righthand").position;
            Vector3 direction = Owner.GetAimDirection();

            // Without a hit within 3 units, no trap is placed.
            if (Physics.Raycast(start, direction, out var hit, 3f, GarratoGame.GetStaticLayers()))
            {
                ForceCast(hit.point, direction);
            }
        }
    }
}
