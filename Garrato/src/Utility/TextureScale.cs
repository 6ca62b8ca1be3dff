using UnityEngine;

namespace Garrato.Utility
{
    /// <summary>
    /// Resizes readable textures on the CPU.
    /// </summary>
    public static class TextureScale
    {
        /// <summary>
        /// Resizes <paramref name="texture"/> in place to <paramref name="newWidth"/> x
        /// <paramref name="newHeight"/>, each new pixel blending the four nearest source pixels.
        /// </summary>
        public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
        {
            if (texture == null || newWidth <= 0 || newHeight <= 0) return;

            int width = texture.width;
            int height = texture.height;
            if (width == newWidth && height == newHeight) return;

            Color[] source = texture.GetPixels();
            Color[] result = new Color[newWidth * newHeight];

            // Pixel centres are matched, so the corners of the image map onto each other.
            float ratioX = (float)width / newWidth;
            float ratioY = (float)height / newHeight;

            for (int y = 0; y < newHeight; y++)
            {
                float sy = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, height - 1);
                int y0 = (int)sy;
                int y1 = Mathf.Min(y0 + 1, height - 1);
                float ty = sy - y0;

                for (int x = 0; x < newWidth; x++)
                {
                    float sx = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, width - 1);
                    int x0 = (int)sx;
                    int x1 = Mathf.Min(x0 + 1, width - 1);
                    float tx = sx - x0;

                    Color bottom = Color.LerpUnclamped(source[y0 * width + x0], source[y0 * width + x1], tx);
                    Color top = Color.LerpUnclamped(source[y1 * width + x0], source[y1 * width + x1], tx);
                    result[y * newWidth + x] = Color.LerpUnclamped(bottom, top, ty);
                }
            }

            texture.Reinitialize(newWidth, newHeight);
            texture.SetPixels(result);
            texture.Apply();
        }
    }
}
