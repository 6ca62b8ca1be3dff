using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// The look of one mesh that goes into a <see cref="MaterialAtlas"/>: either a simple material
    /// tinted by color, or a layered material whose masks are tinted one by one.
    /// </summary>
    [System.Serializable]
    public class AtlasMat
    {
        public Color color = Color.white;
        public Material simpleMaterial;
        public LayerMaterial layeredMateral;

        /// <summary>
        /// Size of the placeholder used when a material has no readable texture.
        /// </summary>
        private const int BlankSize = 4;

        private Material SourceMaterial => layeredMateral != null && layeredMateral.material != null
            ? layeredMateral.material
            : simpleMaterial;

        /// <summary>
        /// Reads the pixels to pack: the material's main texture (a blank white square when it has
        /// none) with every layer's colour multiplied in under its mask.
        /// </summary>
        public MaterialData CollectMaterialData()
        {
            Material material = SourceMaterial;
            Texture2D texture = material != null ? material.mainTexture as Texture2D : null;

            var data = new MaterialData();
            if (texture != null)
            {
                data.width = texture.width;
                data.height = texture.height;
                data.pixels = texture.GetPixels();
            }
            else
            {
                data.width = BlankSize;
                data.height = BlankSize;
                data.pixels = new Color[BlankSize * BlankSize];
                for (int i = 0; i < data.pixels.Length; i++) data.pixels[i] = Color.white;
            }

            if (layeredMateral != null && layeredMateral.layers != null)
            {
                foreach (LayerMaterial.SmartMaterialLayer layer in layeredMateral.layers)
                {
                    if (layer.mask == null)
                    {
                        MaterialAtlas.MultiplyColors(data.pixels, layer.color);
                    }
                    else if (layer.mask.width == data.width && layer.mask.height == data.height)
                    {
                        MaterialAtlas.MultiplyMaskedColors(data.pixels, layer.mask.GetPixels(), layer.color);
                    }
                }
            }

            data.color = color;
            data.color2 = material != null && material.HasProperty("_Color") ? material.color : Color.white;
            return data;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AtlasMat other)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (color != other.color || simpleMaterial != other.simpleMaterial) return false;
            if (layeredMateral == null || other.layeredMateral == null) return layeredMateral == other.layeredMateral;
            return layeredMateral.Equals(other.layeredMateral);
        }

        public override int GetHashCode()
        {
            int hash = color.GetHashCode();
            if (simpleMaterial != null) hash = hash * 31 + simpleMaterial.GetHashCode();
            if (layeredMateral != null) hash = hash * 31 + layeredMateral.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The pixels of one material, ready to be packed, and the two colours they are tinted by.
        /// </summary>
        public class MaterialData
        {
            public int width;
            public int height;
            public Color[] pixels;
            public Color color = Color.white;
            public Color color2 = Color.white;

            public int GetWidth() => width;
            public int GetHeight() => height;
            public Color[] GetPixels() => pixels;
        }
    }

    /// <summary>
    /// A base material plus colour layers, each applied under its mask.
    /// </summary>
    [System.Serializable]
    public class LayerMaterial
    {
        public Material material;
        public List<SmartMaterialLayer> layers = new List<SmartMaterialLayer>();

        [System.Serializable]
        public class SmartMaterialLayer
        {
            public Color color = Color.white;
            public Texture2D mask;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is LayerMaterial other)) return false;
            if (material != other.material) return false;
            int count = layers != null ? layers.Count : 0;
            int otherCount = other.layers != null ? other.layers.Count : 0;
            if (count != otherCount) return false;
            for (int i = 0; i < count; i++)
            {
                if (layers[i].color != other.layers[i].color || layers[i].mask != other.layers[i].mask) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = material != null ? material.GetHashCode() : 0;
            if (layers != null)
            {
                foreach (SmartMaterialLayer layer in layers) hash = hash * 31 + layer.color.GetHashCode();
            }
            return hash;
        }
    }
}
