/*
 * Builds an inventory item's visual by spawning its collect mesh. For slate spell items whose
 * spell enables a simple hand object, it also creates that object's effects in the spell's color
 * under the particle transform. Finally it runs the shared mesh post-processing for the given
 * layer.
 */
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class SpellItemVisualComponent : InventoryItemVisualComponent
    {
        [SerializeField]
        private Transform particlesSpawnTransform;

        [SerializeField]
        private float particleScale = 3;

        public override void ApplyItem(BaseItem item, int layer)
        {
            item.SpawnCollectMesh(meshSpawnTransform);

            SpellData spell = null;
            if (item is SlateSpellItem)
                spell = (item as SlateSpellItem).itemData.spellData.Get().spellData;
            if (spell != null && spell.enableSimpleHandObject)
            {
                SimpleSpellHandObject handObject = new SimpleSpellHandObject(spell.handObject);
                handObject.CreateObjects(spell.Color, particlesSpawnTransform);

                // Enlarges the particle transform and switches every particle system beneath it to
                // Hierarchy scaling, so the particles follow that transform's scale.
                particlesSpawnTransform.localScale = new Vector3(particleScale, particleScale, particleScale);
                foreach (ParticleSystem particleSystem in particlesSpawnTransform.GetComponentsInChildren<ParticleSystem>())
                {
                    ParticleSystem.MainModule module = particleSystem.main;
                    module.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
            }

            PostProcessMeshes(layer);
        }
    }
}
