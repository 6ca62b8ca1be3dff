/*
 * Asset describing one kind of status effect: its display text, icon and tooltip, colour, particle
 * and sound options, AI valuation, which character life modes it applies to, and how it interacts
 * with other effects through the blacklist and weaken lists. Its effects list is a template;
 * StatusEffectInstance deep-copies every Effect each time the status is applied, so this asset's
 * Effect objects are not changed per application. GetAIValue adds a base leveled value to each
 * effect's own AI value. Tooltip text comes from the StatusEffectTooltip field, which reads values
 * from this asset's effects.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Item/Status Effect Data")]
    public class StatusEffectData : SerializedScriptableObject
    {
        public enum AIStatusEffectType
        {
            Friend,
            Enemy,
        }

        /// <summary>
        /// A flags enum, so one status can allow several life modes; the default for
        /// onlyApplyToLifeMode below allows all three.
        /// </summary>
        [System.Flags]
        public enum StatusCharacterLifeMode
        {
            alive = (1 << 0),
            undead = (1 << 1),
            nonlife = (1 << 2),
        }

        public string statusEffectName;

        [Tooltip("{0} used for character name")]
        public string characterNameModifier;
        public Sprite statusEffectIcon;

        public StatusEffectTooltip tooltip;

        public bool isHostile = true;
        public bool showLevel = true;
        public bool isDisease = false;
        public float itemMoneyCost; //amount of money item is worth (excluding the item data dependibility)

        [SerializeField]
        private bool enableColor = false;
        [SerializeField]
        private AppliedColor colors;
        /// <summary>
        /// Returns null whenever enableColor is false, even if colors is assigned, so callers must
        /// handle null.
        /// </summary>
        public AppliedColor Color
        {
            get
            {
                if (!enableColor)
                {
                    return null;
                }
                return colors;
            }
        }

        [SerializeField]
        public bool enableSkinColor = false;
        [SerializeField]
        public float skinColorImportance;
        [SerializeField]
        public float skinColorBias = 0f;
        [SerializeField]
        public float skinColorScale = 0f;
        [SerializeField]
        public float skinColorPower = 0f;
        [SerializeField]
        public float skinColorEmission = 0f;
        [SerializeField]
        public float skinColorAdd = 0f;
        [SerializeField]
        public UnityEngine.Color skinColorColor;
        [SerializeField]
        public float skinColorFadeSpeed = 0f;

        public GameObject particlePrefab;
        public bool attachParticles;
        public bool destroyParticlesOnRemove;
        public bool disableParticleRotation;

        public RaltadexAudioClip onApplySound;

        //ai
        public LeveledFloat aiValue;
        public AIStatusEffectType aiType;

        /// <summary>
        /// Checked in StatusEffectInstance.CreateState against the target character's race life
        /// mode; a value with no flags set matches no character.
        /// </summary>
        public StatusCharacterLifeMode onlyApplyToLifeMode = StatusCharacterLifeMode.alive | StatusCharacterLifeMode.undead | StatusCharacterLifeMode.nonlife;

        public bool hideInFirstPerson = true;

        /// <summary>
        /// When an instance is created, every listed status is removed from the target; with
        /// blacklistWhileActive, later applications of them are removed as well.
        /// </summary>
        public List<StatusEffectData> blacklistStatusEffects;
        public bool blacklistWhileActive;

        /// <summary>
        /// Listed statuses found on the target are removed and applied again at a level lowered by
        /// weakenAmount; instances at level 1 or below are only touched when
        /// allowRemovalIfFullWeaken is set, and then they are removed with no replacement.
        /// </summary>
        public List<StatusEffectData> weakenStatusEffects;
        public LeveledInt weakenAmount;
        public bool allowRemovalIfFullWeaken;
        public bool weakenWhileActive;

        /// <summary>
        /// NonSerialized keeps Unity's serializer off this list, and OdinSerialize lets Odin store
        /// the Effect objects by their concrete types.
        /// </summary>
        [System.NonSerialized]
        [OdinSerialize]
        [HideAllReferenceDrawer]
        public List<Effect> effects = new List<Effect>();

        /// <summary>
        /// These test values are only read by TestTooltip, which logs the tooltip as it would look
        /// with them.
        /// </summary>
        [SerializeField]
        private float testLevel = 1;
        [SerializeField]
        private float testLifetime = 1;
        [SerializeField]
        private bool testTargetSelf = true;
        public void TestTooltip()
        {
            Debug.Log(tooltip.GetTooltip(testLevel, testLifetime, testTargetSelf, this));
        }

        public string GetTooltip(float level, float lifetime, bool targetSelf = false)
        {
            return tooltip.GetTooltip(level, lifetime, targetSelf, this);
        }

        public StatusEffectInstance CreateStatusEffectInstance(float level, float lifetime, StatusEffectVisibility visibility, bool saveState)
        {
            return new StatusEffectInstance(this, level, lifetime, visibility, saveState);
        }

        /// <summary>
        /// Example: base aiValue of 2 at this level plus two effects giving 1 and -0.5 returns 2.5;
        /// target is passed on so effects can weigh it.
        /// </summary>
        public float GetAIValue(float level, IEffectable target = null)
        {
            float value = aiValue.GetValue(level);

            foreach (Effect effect in effects)
            {
                value += effect.GetAIValue(level, aiType, target);
            }
            return value;
        }

        /// <summary>
        /// Checks each race life mode against its own flag; any other mode, or a missing flag,
        /// returns false. Example: flags alive|undead with a nonlife character gives false.
        /// </summary>
        public static bool MatchesLifeMode(StatusCharacterLifeMode statusLifeModeFlag, CharacterRace.CharacterLifeMode characterLifeMode)
        {
            if (characterLifeMode == CharacterRace.CharacterLifeMode.nonlife && statusLifeModeFlag.HasFlag(StatusCharacterLifeMode.nonlife))
            {
                return true;
            }
            if (characterLifeMode == CharacterRace.CharacterLifeMode.alive && statusLifeModeFlag.HasFlag(StatusCharacterLifeMode.alive))
            {
                return true;
            }
            if (characterLifeMode == CharacterRace.CharacterLifeMode.undead && statusLifeModeFlag.HasFlag(StatusCharacterLifeMode.undead))
            {
                return true;
            }

            return false;
        }

        [System.Serializable]
        public class StackMode
        {
            public StackModeType type;
            public float addLevel = 1;
            public float maxLevel = -1;

            public StackMode()
            {

            }
        }

        public enum StackModeType
        {
            RefillLifetime,
            AddLifetime,
            AddLevel,
            NoStack
        }
    }
}
