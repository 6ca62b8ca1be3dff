/*
 * Describes status effects and numbers that scale linearly with a level. LeveledInt, LeveledFloat
 * and LeveledVector3 each compute baseValue + perLevel * level. LeveledStatusEffect holds one
 * fixed level, lifetime and stack mode. LeveledLeveledStatusEffect keeps level and lifetime as
 * LeveledFloats and turns them into a LeveledStatusEffect for a caller's level. When a
 * StatusEffectScalingPresetAsset is assigned, either class takes its level, lifetime and stack
 * mode from the asset instead of its own fields.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class LeveledStatusEffect
    {
        [SerializeField] private StatusEffectData statusEffect;
        [SerializeField] private float level;
        [SerializeField] private float lifetime;
        [SerializeField] private StatusEffectData.StackMode stackMode = new StatusEffectData.StackMode();

        /// <summary>
        /// When set, the asset replaces level, lifetime and stackMode in every getter, and its
        /// curves are evaluated at assetReferenceLevel, not at level.
        /// </summary>
        [SerializeField] StatusEffectScalingPresetAsset assetReference;
        [SerializeField] public float assetReferenceLevel;

        public StatusEffectData StatusEffect => statusEffect;
        public float Level
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.level.GetValue(assetReferenceLevel);
                }
                return level;
            }
        }

        public float Lifetime
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.lifetime.GetValue(assetReferenceLevel);
                }
                return lifetime;
            }
        }

        public StatusEffectData.StackMode StackMode
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.stackMode;
                }
                return stackMode;
            }
        }


        public LeveledStatusEffect() { }

        /// <summary>
        /// lifetime defaults to -1, and a null stackMode is replaced by a new StackMode, so this
        /// constructor never stores null.
        /// </summary>
        public LeveledStatusEffect(StatusEffectData statusEffect, float level, float lifetime = -1, StatusEffectData.StackMode stackMode = null)
        {
            if(stackMode == null)
            {
                stackMode = new StatusEffectData.StackMode();
            }
            this.statusEffect = statusEffect;
            this.level = level;
            this.lifetime = lifetime;
            this.stackMode = stackMode;
        }
    }

    [System.Serializable]
    public class LeveledLeveledStatusEffect
    {
        [SerializeField] private StatusEffectData statusEffect;
        /// <summary>
        /// LeveledFloat(1, 0) gives 1 at every level until edited.
        /// </summary>
        [SerializeField] private LeveledFloat level = new LeveledFloat(1, 0);
        [SerializeField] private LeveledFloat lifetime = new LeveledFloat(1, 0);
        [SerializeField] private StatusEffectData.StackMode stackMode = new StatusEffectData.StackMode();

        [SerializeField] StatusEffectScalingPresetAsset assetReference;

        public StatusEffectData StatusEffect => statusEffect;
        public LeveledFloat Level
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.level;
                }
                return level;
            }
        }

        public LeveledFloat Lifetime
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.lifetime;
                }
                return lifetime;
            }
        }

        public StatusEffectData.StackMode StackMode
        {
            get
            {
                if (assetReference != null)
                {
                    return assetReference.stackMode;
                }
                return stackMode;
            }
        }

        /// <summary>
        /// Without an asset, level and lifetime are evaluated at the caller's level: level 1 + 0.5
        /// per level and lifetime 10 + 2 per level give level 3 and lifetime 18 at level 4. With an
        /// asset, building the result is left to CreatedLeveledStatusEffect.
        /// </summary>
        public LeveledStatusEffect GetLeveledStatusEffect(float level)
        {
            if (assetReference != null)
            {
                return assetReference.CreatedLeveledStatusEffect(statusEffect, level);
            }
            return new LeveledStatusEffect(statusEffect, this.level.GetValue(level), lifetime.GetValue(level), stackMode);
        }
    }

    [System.Serializable]
    public class LeveledInt
    {
        [SerializeField] public int perLevel;
        [SerializeField] public int baseValue = 1;

        public LeveledInt(int baseValue, int perLevel = 0)
        {
            this.baseValue = baseValue;
            this.perLevel = perLevel;
        }

        public int GetValue(float level)
        {
            // Rounds with Mathf.RoundToInt, which sends halves to the even integer: base 1 and
            // perLevel 3 at level 0.5 give 2.5, which is returned as 2.
            return Mathf.RoundToInt(baseValue + (perLevel * level));
        }
    }

    [System.Serializable]
    public class LeveledFloat
    {
        [SerializeField] public float perLevel;
        [SerializeField] public float baseValue = 1;

        /// <summary>
        /// Leaves the field defaults in place, so the value is 1 at every level.
        /// </summary>
        public LeveledFloat()
        {
        }

        public LeveledFloat(float baseValue, float perLevel = 0)
        {
            this.baseValue = baseValue;
            this.perLevel = perLevel;
        }

        public float GetValue(float level)
        {
            return baseValue + (perLevel * level);
        }
    }

    [System.Serializable]
    public class LeveledVector3
    {
        [SerializeField] public Vector3 baseValue = Vector3.one;
        [SerializeField] public Vector3 perLevel = Vector3.one;

        public LeveledVector3(Vector3 baseValue, Vector3 perLevel)
        {
            this.baseValue = baseValue;
            this.perLevel = perLevel;
        }

        public Vector3 GetValue(float level)
        {
            // Scales component-wise: base (1, 1, 1) and perLevel (0.5, 0, 0) at level 2 give (2,
            // 1, 1).
            return baseValue + (perLevel * level);
        }
    }
}
