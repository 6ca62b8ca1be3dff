using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// A body material with colour layers: each layer tints the pixels under its mask, either with
    /// a fixed colour or with a character colour named by colorID (skin, eyes, hair...).
    /// </summary>
    [Serializable]
    public class AvatarMaterial
    {
        [SerializeField]
        private Material material;

        /// <summary>
        /// A simple skin material is replaced by the character's own skin material.
        /// </summary>
        [SerializeField]
        private bool isSimpleSkin;

        [SerializeField]
        private List<AvatarMaterialLayer> layers = new List<AvatarMaterialLayer>();

        public Material Material => material;
        public bool IsSimpleSkin => isSimpleSkin;
        public List<AvatarMaterialLayer> Layers => layers;

        [Serializable]
        public class AvatarMaterialLayer
        {
            public Texture2D mask;
            public bool isStaticColor;
            public Color staticColor = Color.white;
            public string colorID;
        }
    }

    [Serializable]
    public class AvatarMaterialList
    {
        public List<AvatarMaterial> materials = new List<AvatarMaterial>();

        /// <summary>
        /// The first simple skin material, or null.
        /// </summary>
        public AvatarMaterial GetSimpleSkinMaterial()
        {
            if (materials == null) return null;
            foreach (AvatarMaterial material in materials)
            {
                if (material != null && material.IsSimpleSkin) return material;
            }
            return null;
        }
    }
}
