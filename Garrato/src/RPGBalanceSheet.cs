/*
 * Holds balance numbers in a single asset, reached through a lazily loaded static Instance.
 * Headers group the fields into health, stamina, mana, breath, damage and armor, spell, potion,
 * cost, lockpicking and pickpocketing values. The numbers themselves are set in the asset, not in
 * this code. The three cost fields are LevelRange curves, read per level through GetFloat or
 * GetInt.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Single/RPG Balance Sheet")]
    public class RPGBalanceSheet : ScriptableObject
    {
        /// <summary>
        /// Cached after the first successful load and shared by every caller.
        /// </summary>
        private static RPGBalanceSheet instance;
        public static RPGBalanceSheet Instance
        {
            get
            {
                // Unity's overloaded equality also treats a destroyed asset as null, so the cache
                // reloads in that case. If the asset is missing, the cache stays null and each
                // access tries the load again.
                if (instance == null)
                {
                    // The asset must sit in a Resources folder under exactly this name, or
                    // Instance returns null.
                    instance = Resources.Load<RPGBalanceSheet>("rpgbalance-sheet");
                }

                return instance;
            }
        }
        
        #region Health
        /// <summary>
        /// Every float here is 0 in a newly created asset until it is set in the inspector.
        /// </summary>
        [Header("Max Health")]
        public float maxHealthAdd;
        public float maxHealthAddPerAttr;
        public float maxHealthMultAttrPerLvl;
        public float maxHealthAddPerLvl;
        public float maxHealthPlayerMult;
        public float maxHealthMult;
        #endregion

        #region Stamina
        [Header("Max Stamina")]
        public float maxStaminaAdd;
        
        public float maxStaminaMultAttrPerLvl;
        public float maxStaminaAddPerAttr;
        public float maxStaminaAddPerLvl;

        [Header("Stamina Loss")]
        public float staminaLossBase;
        public float staminaLossPerLvl;
        public float staminaLossMultNoWeapon;
        
        [Header("Stamina Growth")]
        public float staminaGrowthMult;
        public float staminaGrowthMultNoWeapon;
        
        [Header("Stamina Costs")]
        public float staminaJumpCostBase;
        public float staminaJumpCostPerLvl;

        public float staminaMeleeHardAttackCost;

        public float staminaMeleeBlockCost;
        public float staminaMeleeParryCost;
        
        public float staminaBowCost;
        #endregion

        #region Mana
        [Header("Max Mana")]
        public float maxManaAdd;
        public float maxManaAddPerAttr;
        public float maxManaMultAttrPerLvl;
        public float maxManaAddPerLvl;

        [Header("Mana Growth")]
        public float manaGrowthAdd;
        public float manaGrowthAddPerAttr;
        public float manaGrowthMultAttr;
        public float manaGrowthAddPerLvl;
        #endregion

        #region Breath
        [Header("Breath")]
        public float maxBreathAdd;
        public float maxBreathAddPerAttr;

        public float breathDamagePerSecond;
        public float breathReductionPerSecond;
        #endregion
        
        #region Damage & Armor
        
        [Header("Simple Damage")]
        public float simpleDamageAdd;
        public float simpleDamageMult;
        public float simpleDamageStrengthAdd;
        public float simpleDamageStrengthMult;
        public float simpleDamageNpcVsNpcMult;
        
        [Header("Armor Rating")]
        public float armorRatingSkillAdd;
        public float armorRatingSkillMult;
        public float armorRatingMultiplier;
        public float armorRatingMinimumSkillMultiplier;
        public float maxDamageThresholdMult;
        
        [Header("Melee Damage")]
        public float meleeDamageAttributeAdd;
        public float meleeDamageAttributeMult;
        public float meleeDamageSkillAdd;
        public float meleeDamageSkillMult;
        public float meleeDamageMinimumSkillMultiplier;
        public float meleeDamageNpcMult;
        
        [Header("Bow Damage")]
        public float bowDamageAttributeAdd;
        public float bowDamageAttributeMult;
        public float bowDamageSkillAdd;
        public float bowDamageSkillMult;
        public float bowDamageMinimumSkillMultiplier;
        public float bowDamageNpcMult;
        
        [Header("Arrow Damage")]
        public float arrowDamageAttributeAdd;
        public float arrowDamageAttributeMult;
        public float arrowDamageSkillAdd;
        public float arrowDamageSkillMult;
        
        [Header("Throwing Damage")]
        public float throwingDamageAttributeAdd;
        public float throwingDamageAttributeMult;
        public float throwingDamageSkillAdd;
        public float throwingDamageSkillMult;
        public float throwingDamageMinimumSkillMultiplier;
        public float throwingDamageNpcMult;
        #endregion

        #region  Spells & Damage
        [Header("Enchantment Level Scaling")]
        public float itemEnchantmentAttributeAdd;
        public float itemEnchantmentAttributeMult;
        public float itemEnchantmentSkillAdd;
        public float itemEnchantmentSkillMult;

        [Header("Spell Level Scaling")]
        public float spellLevelSkillAdd;
        public float spellLevelSkillMult;
        public float spellLevelAttributeAdd;
        public float spellLevelAttributeMult;
        public float spellLevelMinimumSkillMultiplier;

        public float spellMinimumSkillRequirementAdd;
        public float spellMinimumSkillRequirementMult;
        public float spellMinimumSkillRequirementScrollMult;
        
        [Header("Potion Level Scaling")]
        public float potionLevelSkillAdd;
        public float potionLevelSkillMult;
        public float potionLevelAttributeAdd;
        public float potionLevelAttributeMult;
        
        
        [Header("Spell Crit Chance")]
        public float spellCritAttributeAdd;
        public float spellCritAttributeMult;
        #endregion
        
        #region Spell Costs
        [Header("Mana Cost")]
        public float manaCostAdd;
        public float manaCostAddPerSpellLvl;
        public float manaCostPerSpellLvl;
        
        #endregion

        #region Various Costs
        [Header("Costs")]
        public LevelRange spellMoneyCost;
        public LevelRange statusEffectMoneyCost;
        public LevelRange enchantmentMoneyCost;
        #endregion
        #region Lockpicking
        [Header("Level Pick")]
        public float lockLevelMultiplier;
        public float lockLevelAdd;
        public float lockPickSkillAdd;
        public float lockPickSkillMult;
        #endregion
        #region Pickpocketing
        [Header("Pickpocketing")]
        public float pickpocketAdd;
        public float pickpocketTargetAdd;
        public float pickpocketTargetMult;
        public float pickpocketItemWeightAdd;
        public float pickpocketItemWeightMult;
        public float pickpocketItemValueAdd;
        public float pickpocketItemValueMult;
        public float pickpocketSkillAdd;
        public float pickpocketSkillMult;
        public float pickpocketAttributeAdd;
        public float pickpocketAttributeMult;
        #endregion
    }
}
