using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A placed trap (see TrapSpellEffect). The first character to enter its trigger collider sets
    /// it off: the trigger spells are cast at the trap, the status effects are applied to that
    /// character, the trigger prefabs are spawned, and the trap is removed. Whoever placed it
    /// (its owner) does not set it off unless damageOwner is set.
    /// </summary>
    public class TrapComponent : MonoBehaviour, IOwnable
    {
        public bool damageOwner = false;
        public List<LeveledSpellData> triggerSpells = new List<LeveledSpellData>();
        public List<LeveledStatusEffect> triggerStatusEffects = new List<LeveledStatusEffect>();
        public List<GameObject> triggerPrefabs = new List<GameObject>();

        [Tooltip("Seconds after placing before the trap can be set off.")]
        public float armDelay = 0.5f;

        private OwnedObject ownedObject = new OwnedObject();
        private float placedTime;
        private bool triggered;

        OwnedObject IOwnable.OwnedObject => ownedObject;

        public bool IsArmed => !triggered && Time.time >= placedTime + armDelay;

        private void Start()
        {
            placedTime = Time.time;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsArmed)
                return;

            CharacterBase character = other.GetComponentInParent<CharacterBase>();
            if (character == null || character.Dead)
                return;

            if (!damageOwner && ownedObject.IsOwnedBy(character))
                return;

            Trigger(character);
        }

        /// <summary>
        /// Sets the trap off against the character (which may be null, for example when triggered
        /// by a script); a trap goes off only once.
        /// </summary>
        public void Trigger(CharacterBase character)
        {
            if (triggered)
                return;
            triggered = true;

            CharacterBase owner = ownedObject.GetSingleOwner();
            Vector3 position = transform.position;
            Vector3 direction = character != null ? character.transform.position - position : transform.forward;
            if (direction.sqrMagnitude < 1e-6f)
                direction = Vector3.up;
            direction.Normalize();

            if (triggerSpells != null)
            {
                foreach (LeveledSpellData spell in triggerSpells)
                {
                    if (spell == null || spell.spellData == null)
                        continue;
                    SpellInstance instance = spell.spellData.CreateSpellInstance(spell.level, spell.level, owner: owner);
                    instance.ForceCast(position, direction);
                }
            }

            if (character != null && triggerStatusEffects != null)
            {
                foreach (LeveledStatusEffect effect in triggerStatusEffects)
                {
                    if (effect != null)
                        character.ApplyEffect(effect, owner);
                }
            }

            if (triggerPrefabs != null)
            {
                foreach (GameObject prefab in triggerPrefabs)
                {
                    if (prefab == null)
                        continue;
                    GameObject spawned = Instantiate(prefab, position, prefab.transform.rotation);
                    OwnedObject.ApplyOwnersTo(ownedObject, spawned);
                    // Spawned prefabs share the trap's colour, taken from its first status effect.
                    if (triggerStatusEffects != null && triggerStatusEffects.Count > 0)
                        ColorApplier.Apply(triggerStatusEffects[0], spawned);
                }
            }

            Destroy(gameObject);
        }
    }
}
