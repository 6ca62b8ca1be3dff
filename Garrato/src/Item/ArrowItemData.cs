/*
 * Asset data for a projectile item. It holds damage, hit-visual, recovery-chance, audio and
 * projectile settings as Parameter values.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable, CreateAssetMenu(menuName = "Garrato/Item/Projectile")]
    public class ArrowItemData : EquipItemData
    {
        public Parameter<float> damage = new Parameter<float>();
        public Parameter<float> knockbackStrength = new Parameter<float>();
        public Parameter<bool> friendlyFire = new Parameter<bool>();
        public Parameter<bool> spawnVisualOnHitStatic = new Parameter<bool>();
        public Parameter<bool> spawnVisualOnHitCharacter = new Parameter<bool>();
        public Parameter<float> respawnItemPickupChance = new Parameter<float>();
        public Parameter<float> addItemToInventoryChance = new Parameter<float>();
        public Parameter<ProjectileSettings> projectileSettings = new Parameter<ProjectileSettings>();
        public Parameter<GameObject> projectilePrefab = new Parameter<GameObject>();
        public Parameter<RaltadexAudioClip> onShoot = new Parameter<RaltadexAudioClip>();
        public Parameter<bool> stackEffects = new Parameter<bool>();

        /// <summary>
        /// Associates this data with ArrowItem rather than the EquipItem of its base class.
        /// </summary>
        public override System.Type GetItemType()
        {
            return typeof(ArrowItem);
        }
    }
}
