/*
 * Holds one ready-to-cast spell and fans its events out to a list of effect copies. The
 * constructor keeps only the SpellEffect entries from SpellData that match the quick or equipped
 * mode, copies each one and calls Init(this) on it. When enabled and an owner exists, it also
 * spawns a hand object at the visual attach point. Hand and quick attacks first ask every effect
 * CanCastSpell and stop at the first refusal. They then play cast sounds, forward the attack and
 * charge mana once through the hasTakenMana flag. Destroy releases the effects and any spawned
 * hand object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class SpellInstance
    {
        /// <summary>
        /// Cleared at the start of each cast and set by TakeMana, so mana is charged at most once
        /// per cast even if TakeMana runs again before the next cast starts.
        /// </summary>
        private bool hasTakenMana;

        private SimpleSpellHandObject spawnedHandObject;

        /// <summary>
        /// Passed to CalculateManaUse in both TakeMana and HasEnoughMana, so the affordability
        /// check and the actual charge use the same scaled cost.
        /// </summary>
        public float ManaCostMultiplier { get; set; } = 1.0f;

        public SpellData SpellData { get; private set; }

        public float Level { get; private set; }
        public float VisualLevel { get; private set; }

        public List<SpellEffect> Spells { get; private set; }

        public CharacterBase Owner { get; private set; }

        public Item.PrimaryHandItem AttachedItem { get; private set; }

        public bool IsQuickCastMode { get; private set; }

        /// <summary>
        /// Null when there is no attached item or when its state handler is not an
        /// AimingItemHandStateHandler.
        /// </summary>
        public Animation.AimingItemHandStateHandler AttachedSimpleHandStateHandler
        {
            get
            {
                if (AttachedItem == null) return null;

                return AttachedItem.stateHandler as Animation.AimingItemHandStateHandler;
            }
        }

        public SpellInstance(SpellData spellData, float level, float visualLevel, bool isQuickMode = false, CharacterBase owner = null, Item.PrimaryHandItem attachedItem = null)
        {
            SpellData = spellData;
            VisualLevel = visualLevel;
            Level = level;
            IsQuickCastMode = isQuickMode;
            Owner = owner;
            AttachedItem = attachedItem;

            Spells = new List<SpellEffect>();

            // Quick mode drops ApplyEquippedOnly entries and equipped mode drops ApplyQuickUseOnly
            // entries; entries with any other quickMode are kept in both modes.
            for (int i = 0; i < spellData.Spells.Count; i++)
            {
                if (isQuickMode && spellData.Spells[i].quickMode == SpellData.SpellQuickMode.ApplyEquippedOnly ||
                    (!isQuickMode && spellData.Spells[i].quickMode == SpellData.SpellQuickMode.ApplyQuickUseOnly)) 
                    continue;

                // Each kept effect is a serializer deep copy, so the state that Init sets lives on
                // this instance's copy and not on the shared SpellData entry.
                var spell = Sirenix.Serialization.SerializationUtility.CreateCopy(spellData.Spells[i]) as SpellEffect;
                spell.Init(this);
                Spells.Add(spell);
            }

            // The hand object needs both the data flag and an owner; ownerless instances never
            // create one, so Destroy's null check covers that case.
            if (spellData.enableSimpleHandObject && owner != null)
            {
                spawnedHandObject = new SimpleSpellHandObject(spellData.handObject);
                spawnedHandObject.CreateObjects(spellData.Color, GetVisualAttachPoint(), this);
            }
        }

        /// <summary>
        /// Casts at a given point without asking CanCastSpell and without calling TakeMana, so no
        /// mana is deducted here; it only resets the per-cast flag and plays the cast sound at the
        /// position.
        /// </summary>
        public void ForceCast(Vector3 position, Vector3 direction)
        {
            hasTakenMana = false;

            SoundManager.PlayAudioAtPoint(SpellData.castSounds, position, MixerGroup.sfx);

            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].ForceCast(position, direction);
            }
        }

        /// <summary>
        /// Resolution order: the attached item's SpellItemComponent particle transform, then the
        /// owner's right hand for equipped casts or left hand for quick casts, otherwise null.
        /// </summary>
        public Transform GetVisualAttachPoint()
        {
            if (AttachedItem?.attachedObject != null)
            {
                var spellItem = AttachedItem.attachedObject.GameObject.GetComponent<Garrato.SpellItemComponent>();

                if (spellItem != null)
                {
                    return spellItem.ParticlesSpawnTransform;
                }
            }

            if (Owner != null)
            {
                if (!IsQuickCastMode)
                {
                    return Owner.GetRightHand();
                }
                else
                {
                    return Owner.GetLeftHand();
                }
            }

            return null;
        }

        public void OnSheath()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnSheath();
            }
        }

        public void OnUnsheath()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnUnsheath();
            }
        }

        /// <summary>
        /// Every effect must agree; a single false returns before any sound, forwarding or mana
        /// charge. Owner must be non-null here because the sound is placed at Owner.GetRightHand().
        /// </summary>
        public bool OnHandAttack(bool isHardAttack)
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                if (!Spells[i].CanCastSpell()) return false;
            }
            
            hasTakenMana = false;

            SoundManager.PlayAudioAtPoint(SpellData.castSounds, Owner.GetRightHand().position, MixerGroup.sfx);

            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnHandAttack(isHardAttack);
            }

            TakeMana();

            return true;
        }

        /// <summary>
        /// Same gate, sound and single mana charge as OnHandAttack, but forwards OnQuickAttack; the
        /// sound is still placed at the right hand even though quick casts attach to the left.
        /// </summary>
        public bool OnQuickAttack()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                if (!Spells[i].CanCastSpell()) return false;
            }

            hasTakenMana = false;

            SoundManager.PlayAudioAtPoint(SpellData.castSounds, Owner.GetRightHand().position, MixerGroup.sfx);

            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnQuickAttack();
            }

            TakeMana();

            return true;
        }

        public void OnHandAimStart()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnHandAimStart();
            }
        }

        public void OnHandAimStop(bool attackSuccess)
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].OnHandAimStop(attackSuccess);
            }
        }

        /// <summary>
        /// With no owner nothing is deducted, but the flag is still set, so later calls in the same
        /// cast stay no-ops.
        /// </summary>
        private void TakeMana()
        {
            if (hasTakenMana) return;

            if (Owner != null)
            {
                Owner.Stats.AddMana(-SpellData.CalculateManaUse(Level, ManaCostMultiplier));
            }

            hasTakenMana = true;
        }

        /// <summary>
        /// Ownerless instances can always cast; otherwise current mana must be at least the cost,
        /// so equal mana passes.
        /// </summary>
        public bool HasEnoughMana()
        {
            if (Owner == null) return true;

            return Owner.Stats.mana.Value >= SpellData.CalculateManaUse(Level, ManaCostMultiplier);
        }

        /// <summary>
        /// Tears down every effect copy and the hand object if one was spawned.
        /// </summary>
        public void Destroy()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                Spells[i].Destroy();
            }

            if (spawnedHandObject != null)
            {
                spawnedHandObject.Destroy();
            }
        }

        public void AutoDestroy()
        {

        }

        /// <summary>
        /// Linear search over SpellData.subSpells that returns the first entry whose name matches
        /// exactly, or null when none does.
        /// </summary>
        public SpellData.SubSpellData GetSubSpell(string name)
        {
            foreach(var spell in SpellData.subSpells)
            {
                if (spell.name == name) return spell;
            }

            return null;
        }
    }
}
