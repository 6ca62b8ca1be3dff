using Garrato.Animation;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Throwing item for potions. Potions can be thrown as projectiles with GameObject visual effects 
    /// or drunken for applying OnDrink spawns and status effect
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Throwing Potion")]
    public class ThrowingPotionData : ThrowingItemData
    {
        public Parameter<float> costMultiplier = new Parameter<float>();
        public Parameter<List<RaltadexAudioClip>> onDrinkSounds = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<GameObject> areaOfEffectParticles = new Parameter<GameObject>();
        public Parameter<GameObject> singleEffectParticles = new Parameter<GameObject>();
        public Parameter<float> areaOfEffectRange = new Parameter<float>();
        
        /// <summary>
        /// Status effects and level to apply to a character who is hit by the throw
        /// </summary>
        public Parameter<LeveledStatusEffect[]> areaOfEffect = new Parameter<LeveledStatusEffect[]>();
        
        /// <summary>
        /// Whether or not the effects are shared with the drinking character
        /// </summary>
        public Parameter<bool> aoeApplyToSelf = new Parameter<bool>();
        
        public Parameter<int> effectLevelCostOffset = new Parameter<int>();
        /// <summary>
        /// A positive visualLevel overrides the first effect's level in the displayed name. Zero or
        /// a negative value falls back to the effect's own level.
        /// </summary>
        public Parameter<int> visualLevel = new Parameter<int>();

        [Tooltip("Item to spawn when potion is drunk. Generally an empty bottle")]
        public Parameter<ItemData> itemOnDrink = new Parameter<ItemData>();

        [Tooltip("If true, throwing will be disabled, and instead item will be drunken")]
        public Parameter<bool> isDrinkingPotion = new Parameter<bool>();

        public override Type GetItemType()
        {
            return typeof(ThrowingPotion);
        }

        /// <summary>
        /// Falls back to the unreplaced name when there is no first effect to describe. For
        /// example, visualLevel 0 with a first effect at level 2 shows RomanNumerals.ToRoman(2).
        /// </summary>
        public override string GetItemName()
        {
            var name = itemName.Get();
            var areaOfEffectArray = areaOfEffect.Get();

            // Guards the array before element 0 is read, since an empty array would otherwise
            // throw.
            if (areaOfEffectArray == null || areaOfEffectArray.Length == 0 || areaOfEffectArray[0] == null) { return name; }

            var level = visualLevel.Get() > 0 ? visualLevel.Get() : areaOfEffectArray[0].Level;
            return name
                .Replace("{lvl}", RomanNumerals.ToRoman(level))
                .Replace("{name}", areaOfEffectArray[0].StatusEffect.statusEffectName);
        }
    }
}
