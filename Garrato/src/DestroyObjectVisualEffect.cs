/*
 * Puts an override material on the avatar of a living character or a dead body and can animate a
 * shader float on its skinned renderers, either from 0 to 1 or from 1 to 0. Start finds the
 * avatar, preferring a parent DeadBodyContainer's over a parent character's, and applies the
 * material. Reviving the body or destroying this component removes it again.
 */
using UnityEngine;

namespace Garrato
{
    public class DestroyObjectVisualEffect : MonoBehaviour
    {
        [SerializeField]
        private Material overrideMaterial = default;

        [SerializeField]
        private bool enableAnimation = default;

        [SerializeField]
        private string shaderProperty = default;

        [SerializeField]
        private float animateTime = default;

        [SerializeField]
        private bool fadeIn = default;

        /// <summary>
        /// Animation progress from 0 to 1; once it reaches 1, Update stops writing.
        /// </summary>
        private float value;
        /// <summary>
        /// A single block is reused for every renderer.
        /// </summary>
        private MaterialPropertyBlock block;
        private Avatar.CharacterAvatar avatar;
        private DeadBodyContainer deadBody;

        private void Start()
        {
            block = new MaterialPropertyBlock();
            var character = GetComponentInParent<CharacterBase>();
            if(character != null)
            {
                avatar = character.avatar;
            }

            // Checked after the character, so a dead body's avatar replaces the character's.
            deadBody = GetComponentInParent<DeadBodyContainer>();
            if (deadBody != null)
            {
                avatar = deadBody.avatar;

                if (avatar != null && overrideMaterial != null)
                {
                    // Reviving removes the material; this only subscribes when there is a material
                    // to remove.
                    deadBody.OnRevive += ClearMaterial;
                }
            }

            if(avatar != null && overrideMaterial != null)
            {
                avatar.SetOverrideMaterial(overrideMaterial);
            }
        }

        private void OnDestroy()
        {
            if (deadBody != null)
            {
                deadBody.OnRevive -= ClearMaterial;
            }

            if(avatar != null && overrideMaterial != null)
            {
                // Makes the same call as ClearMaterial, with this component's material as the
                // second argument.
                avatar.SetOverrideMaterialIf(null, overrideMaterial);
            }
        }

        void ClearMaterial()
        {
            if (avatar != null)
            {
                avatar.SetOverrideMaterialIf(null, overrideMaterial);
            }
        }

        private void Update()
        {
            // Example: with animateTime 2 at 60 fps, value gains 1/120 per frame and reaches 1
            // after about 120 frames; the last step can push it slightly past 1.
            if(avatar != null && value < 1f && enableAnimation)
            {
                // value rises from 0 to 1 over animateTime seconds and the animation stops once it
                // reaches 1.
                value += Time.deltaTime / animateTime;
                foreach(var renderer in avatar.GetSkinnedMeshRenderers())
                {
                    // This writes to the renderer's property block, so only this avatar's
                    // renderers change.
                    renderer.GetPropertyBlock(block);
                    // With fadeIn the property rises with value; without it, it falls from 1 to 0.
                    block.SetFloat(shaderProperty, fadeIn ? value : 1f - value);
                    renderer.SetPropertyBlock(block);
                }
            }
        }
    }
}
