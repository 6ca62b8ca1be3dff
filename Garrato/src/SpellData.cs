/*
 * Asset describing a spell: its display data, costs, AI hints, optional colour and the list of
 * SpellEffects that define what it does. Spells merges the effects of an optional referenced
 * SpellData ahead of this asset's own effects. Most queries, including quick-use support, AI value
 * and ranged aiming, scan that merged list in order. CreateSpellInstance produces the runtime
 * SpellInstance. Sub-spells are named groups of effects that are copied fresh on each cast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Garrato.Item;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Item/Spell Data")]
    public class SpellData : SerializedScriptableObject
    {
        public string spellName;
        public SpellTooltip tooltip;
        public Sprite icon;
        public StatType statType;
        [Range(0, 1)]
        public float statTypeEffect = 0.5f;
        [SerializeField]
        public float manaCost = 1;
        [SerializeField]
        public float moneyCost = 1;
        [SerializeField]
        public float statPositiveMult = 1f;
        [SerializeField]
        public float statNegativeMult = 1f;
        /// <summary>
        /// Base AI value resolved by level in GetAIValue, before the effects' own values are added.
        /// </summary>
        [SerializeField]
        private LeveledInt AIValue = new LeveledInt(1, 0);
        public AISpellType aiSpellType = AISpellType.Enemy;

        public bool isIlligal;
        public bool enableSimpleHandObject = true;
        public bool quickUseForNPC;
        public LeveledFloat quickUseCooldown = new LeveledFloat(4, 0);
        public LeveledFloat castCooldown = new LeveledFloat(1, 0);
        public RangedItemAIBehavior itemBehavior;
        public SimpleSpellHandObject handObject;

        [SerializeField]
        private bool enableColor;
        [SerializeField]
        private StatusEffectData useStatusEffectColor;
        [SerializeField, Tooltip("If status effect color is not set, will use this simple color value")]
        private AppliedColor simpleColor;
        public enum AISpellType
        {
            Friend,
            Enemy
        }

        /// <summary>
        /// NonSerialized hides these fields from Unity's serializer, while OdinSerialize lets the
        /// Odin-backed SerializedScriptableObject store them, including polymorphic SpellEffect
        /// types.
        /// </summary>
        [NonSerialized, OdinSerialize, HideAllReferenceDrawer] 
        private List<SpellEffect> spells = new List<SpellEffect>();
        [NonSerialized, OdinSerialize, HideAllReferenceDrawer]
        public List<SubSpellData> subSpells = new List<SubSpellData>();
        public List<RaltadexAudioClip> castSounds;
        public SpellData spellEffectReference;

        [System.Serializable]
        public class SubSpellData
        {
            [NonSerialized, OdinSerialize, HideAllReferenceDrawer]
            public List<SpellEffect> effects = new List<SpellEffect>();
            public string name;
            /// <summary>
            /// Returns the first effect in list order that is of type T, or null if there is none.
            /// </summary>
            public T GetFirstEffect<T>() where T : SpellEffect
            {
                foreach (var effect in effects)
                {
                    if (effect is T t)
                    {
                        return t;
                    }
                }
                return null;
            }

            /// <summary>
            /// Each effect is deep-copied with Odin and initialised with the spell instance, so the
            /// asset's own effects are never cast directly. All copies are initialised before any
            /// of them casts.
            /// </summary>
            public void ForceCast(SpellInstance spellInstance, Vector3 position, Vector3 direction)
            {
                List<SpellEffect> effectInstances = new List<SpellEffect>();
                foreach (var effect in effects)
                {
                    SpellEffect spellEffect = Sirenix.Serialization.SerializationUtility.CreateCopy(effect) as SpellEffect;
                    spellEffect.Init(spellInstance);
                    effectInstances.Add(spellEffect);
                }

                foreach (var effect in effectInstances)
                {
                    effect.ForceCast(position, direction);
                }
            }
        }


        public enum SpellQuickMode
        {
            ApplyAlways,
            ApplyEquippedOnly,
            ApplyQuickUseOnly
        }


        [SerializeField]
        private float testLevel = 1;
        /// <summary>
        /// Logs the tooltip produced at testLevel.
        /// </summary>
        public void TestTooltip()
        {
            Debug.Log(tooltip.GetTooltip(testLevel, this));
        }

        /// <summary>
        /// With a reference set, returns a new list with the referenced asset's own effects first,
        /// followed by this asset's effects. Without one, returns the field itself, so changes to
        /// that list change this asset.
        /// </summary>
        public List<SpellEffect> Spells
        {
            get
            {
                if (spellEffectReference != null)
                {
                    List<SpellEffect> list = new List<SpellEffect>(spellEffectReference.spells);
                    list.AddRange(spells);
                    return list;
                }
                return spells;
            }
        }

        /// <summary>
        /// Returns null when colouring is disabled. It uses the status effect's colour when that
        /// exists and is non-null, and falls back to simpleColor otherwise.
        /// </summary>
        public AppliedColor Color
        {
            get
            {
                if (!enableColor)
                {
                    return null;
                }
                return useStatusEffectColor?.Color ?? simpleColor;
            }
        }

        public string GetTooltip(float level)
        {
            return tooltip.GetTooltip(level, this);
        }

        /// <summary>
        /// Dictionary.Add throws if two effects report the same LeveledStatusEffect key.
        /// </summary>
        public Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            Dictionary<LeveledStatusEffect, string> tooltips = new Dictionary<LeveledStatusEffect, string>();
            foreach (SpellEffect effect in spells)
            {
                foreach (KeyValuePair<LeveledStatusEffect, string> pair in effect.GetStatusEffectTooltips(level))
                {
                    tooltips.Add(pair.Key, pair.Value);
                }
            }
            return tooltips;
        }


        public SpellInstance CreateSpellInstance(float level, float visualLevel, bool quickCast = false, CharacterBase owner = null, PrimaryHandItem attachedItem = null)
        {
            return new SpellInstance(this, level, visualLevel, quickCast, owner, attachedItem);
        }

        /// <summary>
        /// Computes (add + addPerLvl·level + level·perLvl·manaCost)·multiplier using the balance
        /// sheet values. For example, with add 1, addPerLvl 0.5, perLvl 2, manaCost 3, level 4 and
        /// multiplier 1, the result is 1 + 2 + 24 = 27.
        /// </summary>
        public float CalculateManaUse(float spellLevel, float manaCostMultiplier)
        {
            float manaCostAdd = RPGBalanceSheet.Instance.manaCostAdd;
            float manaCostAddPerSpellLvl = RPGBalanceSheet.Instance.manaCostAddPerSpellLvl;
            float manaCostPerSpellLvl = RPGBalanceSheet.Instance.manaCostPerSpellLvl;

            return (manaCostAdd + manaCostAddPerSpellLvl * spellLevel + spellLevel * manaCostPerSpellLvl * manaCost) * manaCostMultiplier;
        }

        /// <summary>
        /// Non-players need quickUseForNPC set. After that, any effect whose quick mode is
        /// ApplyAlways or ApplyQuickUseOnly is enough for the spell to support quick use.
        /// </summary>
        public bool SupportsQuickUse(bool isPlayer)
        {
            if (!isPlayer && !quickUseForNPC)
            {
                return false;
            }

            for (int i = 0; i < Spells.Count; i++)
            {
                if (Spells[i].quickMode == SpellQuickMode.ApplyAlways || Spells[i].quickMode == SpellQuickMode.ApplyQuickUseOnly)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Adds each effect's value to the leveled base. Any negative effect value short-circuits
        /// to -1. For example, a base of 2 with effects of 1.5 and 3 gives 6.5, while an effect of
        /// -0.1 anywhere gives -1.
        /// </summary>
        public float GetAIValue(float level, CharacterBase caster = null, IEffectable target = null)
        {
            float value = AIValue.GetValue(level);

            for (int i = 0; i < Spells.Count; i++)
            {
                float val = Spells[i].GetAIValue(level, caster, target);
                if (val < 0)
                {
                    return -1;
                }
                value += val;
            }
            return value;
        }

        public bool SupportsRangedAttack()
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                if (Spells[i] is IRangedSpellEffect)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first ranged effect in list order decides the direction and the result. With no
        /// ranged effect, the method returns false and a zero direction.
        /// </summary>
        public bool GetRangedAttackAimDirection(CharacterBase caster, Vector3 startPosition, Vector3 targetPosition, float spellLevel, out Vector3 direction)
        {
            for (int i = 0; i < Spells.Count; i++)
            {
                if (Spells[i] is IRangedSpellEffect rangedSpellEffect)
                {
                    return rangedSpellEffect.GetAimDirection(startPosition, targetPosition, caster, spellLevel, out direction);

                }
            }

            direction = Vector3.zero;
            return false;
        }
    }
}
