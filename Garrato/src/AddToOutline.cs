using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Marks the renderer on this object for the interaction outline while the component exists.
    /// The layer picks the outline colour (white, red, blue: InteractionOutlineColor minus one).
    /// The outline pass reads the registered renderers per layer; destroying the component removes
    /// the outline.
    /// </summary>
    public class AddToOutline : MonoBehaviour
    {
        public const int LayerCount = 3;

        private static readonly List<Renderer>[] renderersByLayer = CreateLayers();

        [SerializeField]
        private int layer = 0;

        private Renderer targetRenderer;
        private bool registered;

        public int Layer => layer;

        /// <summary>
        /// Renderers currently outlined on a layer; empty for a layer out of range.
        /// </summary>
        public static IReadOnlyList<Renderer> GetRenderers(int layer)
        {
            if (layer < 0 || layer >= LayerCount)
                return new List<Renderer>();
            renderersByLayer[layer].RemoveAll(r => r == null);
            return renderersByLayer[layer];
        }

        public static bool IsOutlined(Renderer renderer)
        {
            for (int i = 0; i < LayerCount; i++)
            {
                if (renderersByLayer[i].Contains(renderer))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the outline to another layer (colour); values are clamped to the known layers.
        /// </summary>
        public void SetLayer(int layer)
        {
            Unregister();
            this.layer = Mathf.Clamp(layer, 0, LayerCount - 1);
            if (isActiveAndEnabled)
                Register();
        }

        private void OnEnable()
        {
            Register();
        }

        private void OnDisable()
        {
            Unregister();
        }

        private void OnDestroy()
        {
            Unregister();
        }

        private void Register()
        {
            if (registered)
                return;
            if (targetRenderer == null)
                targetRenderer = GetComponent<Renderer>();
            if (targetRenderer == null)
                return;

            var list = renderersByLayer[Mathf.Clamp(layer, 0, LayerCount - 1)];
            if (!list.Contains(targetRenderer))
                list.Add(targetRenderer);
            registered = true;
        }

        private void Unregister()
        {
            if (!registered)
                return;
            renderersByLayer[Mathf.Clamp(layer, 0, LayerCount - 1)].Remove(targetRenderer);
            registered = false;
        }

        private static List<Renderer>[] CreateLayers()
        {
            var layers = new List<Renderer>[LayerCount];
            for (int i = 0; i < LayerCount; i++)
                layers[i] = new List<Renderer>();
            return layers;
        }
    }
}
