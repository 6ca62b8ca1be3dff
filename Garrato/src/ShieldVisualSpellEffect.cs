/*
 * Spawns a shield object around the owner when the effect is initialised and removes it on
 * Destroy; casting does nothing. The size comes from the owner's CharacterBoundsComponent or,
 * without one, from the local bounds of its first skinned mesh.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class ShieldVisualSpellEffect : SpellEffect
    {
        [SerializeField] protected GameObject shieldPrefab;

        private GameObject spawnedShield;

        public override void Init(SpellInstance instance)
        {
            base.Init(instance);

            CharacterBoundsComponent boundsComponent = Owner.gameObject.GetComponent<CharacterBoundsComponent>();

            float shieldRadius = 0f;
            float shieldOffset = 0f;
            float shieldHeight = 0f;
            if (boundsComponent != null)
            {
                shieldRadius = boundsComponent.ShieldRadius;
                shieldOffset = boundsComponent.ShieldOffset;
                shieldHeight = boundsComponent.ShieldHeight;
            }
            else
            {
                var renderer = Owner.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

                if (renderer == null)
                {
                    Debug.LogError("Cannot find CharacterBoundsComponent or skinned mesh renderer");
                    // Without either source, no shield is spawned and spawnedShield stays null.
                    return;
                }
                
                Debug.LogWarning("Cannot find CharacterBoundsComponent, using bounds of mesh instead");

                // Example: mesh bounds 0.6 wide and 1.8 tall give radius 0.8, scale (1.6, 1.8,
                // 1.6) and an offset of 0.3.
                shieldRadius = renderer.localBounds.size.x + 0.2f;
                shieldHeight = renderer.localBounds.size.y;
                shieldOffset = renderer.localBounds.size.y / 6f;
            }

            spawnedShield = Object.Instantiate(shieldPrefab);
            spawnedShield.transform.parent = Owner.transform;
            // X and Z take the diameter, Y the height; the offset then lifts the shield along the
            // owner's up axis.
            spawnedShield.transform.localScale = new Vector3(shieldRadius * 2f, shieldHeight, shieldRadius * 2f);

            spawnedShield.transform.localPosition = new Vector3(0f, shieldOffset, 0f);
        }

        public override void ForceCast(Vector3 position, Vector3 direction)
        {
        }

        public override void Destroy()
        {
            base.Destroy();

            Object.Destroy(spawnedShield);
        }
    }
}
