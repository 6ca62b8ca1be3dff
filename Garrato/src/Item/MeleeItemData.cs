using Garrato.Animation;
using Garrato.Audio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item type config class for melee items
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Melee Weapon")]
    public class MeleeItemData : PrimaryHandItemData
    {
        /// <summary>
        /// damageMin and damageMax presumably bound a rolled damage range. Nothing here checks that
        /// min is at most max.
        /// </summary>
        public Parameter<float> damageMin = new Parameter<float>();
        public Parameter<float> damageMax = new Parameter<float>();
        public Parameter<StatChanceRange> criticalHitChanceRange = new Parameter<StatChanceRange>();
        public Parameter<StatChanceRange> stunChanceRange = new Parameter<StatChanceRange>();
        public Parameter<StatChanceRange> bleedChanceRange = new Parameter<StatChanceRange>();

        /// <summary>
        /// Multiplier of damage when giving critical damage
        /// </summary>
        public Parameter<float> critDamageMult = new Parameter<float>(1.5f);

        /// <summary>
        /// Knockback blocked by armor or shields
        /// </summary>
        public Parameter<float> knockbackStrength = new Parameter<float>();

        /// <summary>
        /// Knockback overrides shields and armor
        /// </summary>
        public Parameter<float> knockbackStrengthHard = new Parameter<float>();

        public Parameter<float> stealthHitChance = new Parameter<float>();

        public Parameter<LeveledStatusEffect> bleedStatusEffect = new Parameter<LeveledStatusEffect>();

        public Parameter<float> bleedMultiplier = new Parameter<float>();

        /// <summary>
        /// A hard attack damage multiplier added onto damage
        /// </summary>
        public Parameter<float> hardAttackDamMult = new Parameter<float>();

        /// <summary>
        /// attributeType and statType pick which character stats scale this weapon. minimumSkill is
        /// the threshold paired with statType.
        /// </summary>
        public Parameter<StatType> attributeType = new Parameter<StatType>();
        public Parameter<StatType> statType = new Parameter<StatType>();
        public Parameter<int> minimumSkill = new Parameter<int>();

        /// <summary>
        /// Multiplier of stamina drained when attacking hard
        /// </summary>
        public Parameter<float> hardAttackStaminaMultiplier = new Parameter<float>();

        /// <summary>
        /// Multiplier of stamina drained when blocking a melee attack
        /// </summary>
        public Parameter<float> blockStaminaMultiplier = new Parameter<float>();

        /// <summary>
        /// Multiplier of stamina drained when parrying a melee attack
        /// </summary>
        public Parameter<float> parryStaminaMultiplier = new Parameter<float>();

        public Parameter<List<RaltadexAudioClip>> onAttackSounds = new Parameter<List<RaltadexAudioClip>>();

        
        public Parameter<CameraShakeValues> attackStartCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> attackStartHardCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> attackHitCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> attackHitHardCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> parryCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> blockCameraShake = new Parameter<CameraShakeValues>();
        public Parameter<CameraShakeValues> stunCameraShake = new Parameter<CameraShakeValues>();

        /// <summary>
        /// Whether attacks with this item can be parried
        /// </summary>
        public Parameter<bool> canBeParried = new Parameter<bool>();

        /// <summary>
        /// Can block projectiles
        /// </summary>
        public Parameter<bool> canBlockProjectiles = new Parameter<bool>();

        /// <summary>
        /// Lets Melee AI attempt to always block projectiles
        /// </summary>
        public Parameter<bool> aiAlwaysTryToBlock = new Parameter<bool>();

        /// <summary>
        /// Melee AI behavior for this item
        /// </summary>
        public Parameter<MeleeItemAIBehavior> itemAIBehavior = new Parameter<MeleeItemAIBehavior>();

        public Parameter<MaterialSound> hitMaterialSound = new Parameter<MaterialSound>();

        /// <summary>
        /// Particle system for blood spawn on hit
        /// </summary>
        public Parameter<GameObject> bloodParticles = new Parameter<GameObject>();


        /// <summary>
        /// Melee assets create MeleeItem instances.
        /// </summary>
        public override Type GetItemType()
        {
            return typeof(MeleeItem);
        }
    }
}
