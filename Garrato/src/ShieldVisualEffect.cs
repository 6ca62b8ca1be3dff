/*
 * Spawns a shield prefab as a child of the target, sized from the target's
 * CharacterBoundsComponent or, if that is missing, from the mesh bounds of its first skinned mesh
 * renderer. The shield can be tinted with a status effect's color, and Remove destroys it.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class ShieldVisualEffect : Effect
    {
        public GameObject shieldPrefab;

        [Tooltip("Optional status effect to apply its color to shield (Will not override material)")]
        public StatusEffectData colorApplier;

        private GameObject spawnedShield;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            CharacterBoundsComponent bounds = TargetCharacter.gameObject.GetComponent<CharacterBoundsComponent>();
            float width = 0f;
            float heightOffset = 0f;
            float height = 0f;
            if (bounds != null)
            {
                // The radius is doubled into a diameter when the scale is set below.
                width = bounds.ShieldRadius;
                heightOffset = bounds.ShieldOffset;
                height = bounds.ShieldHeight;
            }
            else
            {
                var renderer = TargetCharacter.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (renderer == null)
                {
                    Debug.LogError("Cannot find CharacterBoundsComponent or skinned mesh renderer");
                    // With neither source of bounds, only an error is logged and no shield is
                    // spawned.
                    return;
                }
                Debug.LogWarning("Cannot find CharacterBoundsComponent, using bounds of mesh instead");
                // Fallback sizing: mesh width as the radius, twice the mesh height, and the mesh
                // centre height as the offset. Example: width 0.8 gives an x scale of 1.6.
                width = renderer.sharedMesh.bounds.size.x;
                height = renderer.sharedMesh.bounds.size.y * 2f;
                heightOffset = renderer.sharedMesh.bounds.center.y;
            }

                spawnedShield = UnityEngine.Object.Instantiate(shieldPrefab);
            spawnedShield.transform.parent = TargetCharacter.transform;
            // Example: radius 0.5 and height 2 give a scale of (1, 2, 1).
            spawnedShield.transform.localScale = new Vector3(width * 2f, height, width * 2f);
            spawnedShield.transform.localPosition = new Vector3(0f, heightOffset, 0f);
            if (colorApplier != null)
            {
                // Applies the color of the given status effect; the comment on the field says the
                // material is kept.
                ColorApplier.Apply(colorApplier, spawnedShield);
            }
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (spawnedShield != null)
            {
                GameObject.Destroy(spawnedShield);
            }
        }
    }
}
