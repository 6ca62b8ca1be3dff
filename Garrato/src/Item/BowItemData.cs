/*
 * Asset data for a ranged weapon held in the primary hand, naming BowItem as its runtime type. It
 * carries damage ranges, chance ranges for critical, stun and bleed effects, falloff, audio,
 * ammunition slot and AI behaviour settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.Serialization;

namespace Garrato.Item
{
    [Serializable, CreateAssetMenu(menuName = "Garrato/Item/Ranged Weapon")]
    public class BowItemData : PrimaryHandItemData
    {
        public Parameter<string> itemTypeTooltip = new Parameter<string>();
        public Parameter<float> damageMin = new Parameter<float>();
        public Parameter<float> damageMax = new Parameter<float>();
        public Parameter<float> bleedMultiplier = new Parameter<float>();
        public Parameter<float> shootStaminaMultiplier = new Parameter<float>();
        /// <summary>
        /// Critical, stun and bleed chances are each a StatChanceRange, while bleedMultiplier and
        /// bleedStatusEffect hold the rest of the bleed settings.
        /// </summary>
        public Parameter<StatChanceRange> criticalHitChanceRange = new Parameter<StatChanceRange>();
        public Parameter<StatChanceRange> stunChanceRange = new Parameter<StatChanceRange>();
        public Parameter<StatChanceRange> bleedChanceRange = new Parameter<StatChanceRange>();
        /// <summary>
        /// The critical damage multiplier starts at 1.5 on new assets; the ammo mass and aim
        /// animation speed multipliers below start at 1.
        /// </summary>
        public Parameter<float> critDamageMult = new Parameter<float>(1.5f);
        public Parameter<float> knockbackStrength = new Parameter<float>();
        public Parameter<float> stealthHitChance = new Parameter<float>();
        public Parameter<float> ammoMassMultiplier = new Parameter<float>(1f);
        /// <summary>
        /// Both falloff fields start at -1 on new assets, the only negative starting values in this
        /// class.
        /// </summary>
        public Parameter<float> damageFalloffDistance = new Parameter<float>(-1f);
        public Parameter<float> damageFalloff = new Parameter<float>(-1f);
        public Parameter<int> minimumSkill = new Parameter<int>();
        public Parameter<List<RaltadexAudioClip>> onAttackSound = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<RaltadexAudioClip>> aimSound = new Parameter<List<RaltadexAudioClip>>();

        public Parameter<ItemSlotType> projectileSlot = new Parameter<ItemSlotType>();
        public Parameter<Sprite> projectileIcon = new Parameter<Sprite>();

        public Parameter<float> aimAnimationSpeedMultiplier = new Parameter<float>(1f);

        public Parameter<LeveledStatusEffect> bleedStatusEffect = new Parameter<LeveledStatusEffect>();

        public Parameter<RangedItemAIBehavior> itemAIBehavior = new Parameter<RangedItemAIBehavior>();

        public override Type GetItemType()
        {
            return typeof(BowItem);
        }
    }
}
