/*
 * Item data for thrown weapons, holding the missile prefab, damage, chance, pickup-respawn and
 * sound settings. ItemData.CreateItemInstance reads GetItemType to build the matching item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item data for ThrowingItem type items. 
    /// Throwing items allow for throwing a instantiated GameObject prefab (missilePrefab param) 
    /// as a missile with impact damage and other effects if the projectile makes collision with another rigidbody.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Throwing Weapon")]
    public class ThrowingItemData : PrimaryHandItemData
    {
        public Parameter<string> itemTypeTooltip = new Parameter<string>();
        public Parameter<GameObject> missilePrefab = new Parameter<GameObject>();
        public Parameter<Vector3> missileRotation = new Parameter<Vector3>();
        public Parameter<float> damage = new Parameter<float>();
        public Parameter<float> bleedMultiplier = new Parameter<float>();
        /// <summary>
        /// Both falloff values start at 0 unless they are set on the asset.
        /// </summary>
        public Parameter<float> damageFalloffDistance = new Parameter<float>(0);
        public Parameter<float> damageFalloff = new Parameter<float>(0);
        public Parameter<float> critChance = new Parameter<float>();
        public Parameter<float> stunChance = new Parameter<float>();
        public Parameter<float> bleedChance = new Parameter<float>();
        /// <summary>
        /// Defaults to 1.5, the same default used in MeleeItemData.
        /// </summary>
        public Parameter<float> critDamageMult = new Parameter<float>(1.5f);
        public Parameter<float> quickslotCooldownTime = new Parameter<float>();
        public Parameter<LeveledStatusEffect> bleedStatusEffect = new Parameter<LeveledStatusEffect>();

        public Parameter<bool> spawnVisualOnHitStatic = new Parameter<bool>();

        public Parameter<bool> spawnVisualOnHitCharacter = new Parameter<bool>();

        /// <summary>
        /// The respawn chance and the add-to-inventory chance are separate per-asset settings with
        /// no built-in default.
        /// </summary>
        public Parameter<float> respawnItemPickupChance = new Parameter<float>();

        public Parameter<float> addItemToInventoryChance = new Parameter<float>();

        public Parameter<int> minimumSkill = new Parameter<int>();
        public Parameter<ProjectileSettings> missileSettings = new Parameter<ProjectileSettings>();
        public Parameter<List<RaltadexAudioClip>> onShootSounds = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<RaltadexAudioClip>> onHitSounds = new Parameter<List<RaltadexAudioClip>>();

        /// <summary>
        /// Ranged AI behavior
        /// </summary>
        public Parameter<RangedItemAIBehavior> itemAIBehavior = new Parameter<RangedItemAIBehavior>();

        /// <summary>
        /// ThrowingPotionData overrides this, so potion assets build a ThrowingPotion instead of a
        /// ThrowingItem.
        /// </summary>
        public override Type GetItemType()
        {
            return typeof(ThrowingItem);
        }
    }
}
