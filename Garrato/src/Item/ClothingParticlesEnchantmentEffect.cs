/*
 * An enchantment effect that attaches a particle prefab to the enchanted item's renderer and makes
 * every particle system in it emit from that skinned mesh. Equipping subscribes to the avatar's
 * mesh-refresh event and spawns once right away, so particles are created again whenever the
 * avatar rebuilds its meshes. Unequipping unsubscribes and destroys the last spawned instance.
 */
using System;
using UnityEngine;

namespace Garrato.Item
{
    [Serializable]
    public class ClothingParticlesEnchantmentEffect : EnchantmentEffect
    {
        #region VARIABLES
        public GameObject particlePrefab;
        public bool applyOnItemPickup;

        GameObject particlePrefabInstance;
        #endregion VARIABLES

        #region FUNCTIONS
        public override void OnEquip()
        {
            EnchantmentInstance.CharacterOwner.avatar.OnSkinnedMeshRefresh += OnRefresh;
            OnRefresh();
        }

        void OnRefresh()
        {
            var skinMeshRenderer = EnchantmentInstance.CharacterOwner.avatar.GetEnchantedRenderer(EnchantmentInstance.EquipItem);
            // Nothing is spawned when the avatar returns no renderer for the equipped item.
            if (skinMeshRenderer != null)
            {
                particlePrefabInstance = GameObject.Instantiate(particlePrefab, skinMeshRenderer.transform);
                var particles = particlePrefabInstance.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in particles)
                {
                    // The shape module is a struct accessor, and writing to this local copy still
                    // updates the particle system.
                    var shape = particle.shape;
                    shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                    shape.skinnedMeshRenderer = skinMeshRenderer;
                }
            }
        }

        public override void OnUnequip()
        {
            EnchantmentInstance.CharacterOwner.avatar.OnSkinnedMeshRefresh -= OnRefresh;
            if (particlePrefabInstance != null)
            {
                GameObject.Destroy(particlePrefabInstance);
            }
        }

        /// <summary>
        /// This effect adds nothing to AI valuation.
        /// </summary>
        public override float GetAIValue(float level, CharacterBase owner = null)
        {
            return 0f;
        }
        #endregion FUNCTIONS
    }
}
