/*
 * Builds a second texture beside the avatar atlas: CreateExtraTextures paints each enchanted
 * mesh's colour into its atlas rect, and ApplyExtraValuesToMaterial binds it to the material. The
 * texture is made once and resized on later builds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The atlas for character avatars. Meshes may be marked enchanted; their rects are drawn in
    /// an enchantment map (their enchantment colour, black elsewhere) that the material gets as
    /// "_EnchantmentMap".
    /// </summary>
    public class CharacterMaterialAtlas : MaterialAtlas
    {
        private Texture2D enchantmentMap;

        public class CharacterAtlasMesh : AtlasMesh
        {
            public bool enchanted;
            public Color enchantmentColor;
        }

        protected override void CreateExtraTextures(List<AtlasMesh> meshes, Rect[] rects, Vector2Int size)
        {
            // Kept parallel to meshes; meshes that are not enchanted keep the default Color, zero
            // in every channel.
            Color[] colors = new Color[meshes.Count];
            bool anyEnchanted = false;
            for (int i = 0; i < meshes.Count; i++)
            {
                if (meshes[i] is CharacterAtlasMesh characterMesh && characterMesh.enchanted)
                {
                    colors[i] = characterMesh.enchantmentColor;
                    anyEnchanted = true;
                }
            }

            // With no enchanted mesh, or no rects, the map is neither created nor redrawn.
            if (!anyEnchanted || rects == null) return;

            if (enchantmentMap == null)
            {
                enchantmentMap = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
                enchantmentMap.name = "Avatar Enchantment Map";
                // Point filtering keeps a rect's colour from blending into its neighbours when
                // sampled.
                enchantmentMap.filterMode = FilterMode.Point;
            }
            else
            {
                enchantmentMap.Resize(size.x, size.y);
            }

            CreateSimpleMap(enchantmentMap, rects, colors);
            // Uploads the drawn pixels to the GPU; without it the material samples stale content.
            enchantmentMap.Apply();
        }

        protected override void ApplyExtraValuesToMaterial(List<AtlasMesh> meshes)
        {
            base.ApplyExtraValuesToMaterial(meshes);
            // Set only once some build had an enchanted mesh.
            if (enchantmentMap != null)
            {
                atlasMaterial.SetTexture("_EnchantmentMap", enchantmentMap);
            }
        }
    }
}
