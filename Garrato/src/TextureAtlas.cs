using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Packs several textures into one atlas texture. The atlas starts at the smallest power of two
    /// holding the largest texture and doubles its smaller side until everything fits.
    /// </summary>
    public class TextureAtlas
    {
        /// <summary>
        /// The largest side the atlas may grow to.
        /// </summary>
        public int maxSize = 8192;

        /// <summary>
        /// The atlas made by the last <see cref="PackTextures"/>; null before, or when the textures
        /// did not fit.
        /// </summary>
        public Texture2D PackedTexture { get; private set; }

        /// <summary>
        /// Where each texture went in the atlas, in 0..1 texture space, in the order given.
        /// </summary>
        public Rect[] Rects { get; private set; }

        /// <summary>
        /// Builds <see cref="PackedTexture"/> from <paramref name="textures"/> (null entries get an
        /// empty rect) and returns their rects. Returns null when they cannot fit within
        /// <see cref="maxSize"/>.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures)
        {
            PackedTexture = null;
            Rects = null;
            if (textures == null || textures.Length == 0) return null;

            int largest = 1;
            foreach (Texture2D texture in textures)
            {
                if (texture != null) largest = Mathf.Max(largest, Mathf.Max(texture.width, texture.height));
            }
            int width = Mathf.NextPowerOfTwo(largest);
            int height = width;

            while (width <= maxSize && height <= maxSize)
            {
                Rect[] pixelRects = TryPack(textures, width, height);
                if (pixelRects != null)
                {
                    PackedTexture = Build(textures, pixelRects, width, height);
                    Rects = new Rect[pixelRects.Length];
                    for (int i = 0; i < pixelRects.Length; i++)
                    {
                        Rect r = pixelRects[i];
                        Rects[i] = new Rect(r.x / width, r.y / height, r.width / width, r.height / height);
                    }
                    return Rects;
                }

                if (width <= height) width *= 2;
                else height *= 2;
            }

            Debug.LogError("Textures do not fit in an atlas of " + maxSize + "x" + maxSize);
            return null;
        }

        private static Rect[] TryPack(Texture2D[] textures, int width, int height)
        {
            var packer = new MaxRectsBinPack(width, height, false);
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] == null) continue;
                Rect rect = packer.Insert(textures[i].width, textures[i].height,
                    MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestAreaFit);
                if (rect.width == 0 || rect.height == 0) return null;
                rects[i] = rect;
            }
            return rects;
        }

        private static Texture2D Build(Texture2D[] textures, Rect[] pixelRects, int width, int height)
        {
            var atlas = new Texture2D(width, height, TextureFormat.RGBA32, false);
            atlas.SetPixels(new Color[width * height]);
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] == null) continue;
                Rect r = pixelRects[i];
                atlas.SetPixels((int)r.x, (int)r.y, (int)r.width, (int)r.height, textures[i].GetPixels());
            }
            atlas.Apply();
            return atlas;
        }
    }
}
