using UnityEngine;

namespace Garrato.FoliageV2
{
    /// <summary>
    /// A placed tree. Besides the transform it keeps its leaf colour choice: a variation index and
    /// a random point on that variation's gradient.
    /// </summary>
    [System.Serializable]
    public class TreeFoliageInstance : FoliageInstance
    {
        [SerializeField] private float leafColorRandom;
        [SerializeField] private int leafColorVariation;

        [System.NonSerialized] private bool hasLeafColor;
        [System.NonSerialized] private Color leafColor;

        public TreeFoliageInstance(int assetID) : base(assetID)
        {
        }

        public void SetLeafColor(float random, int variation)
        {
            leafColorRandom = random;
            leafColorVariation = variation;
            hasLeafColor = false;
        }

        /// <summary>
        /// The colour is worked out once and cached; force works it out again (e.g. after the
        /// asset's gradients changed).
        /// </summary>
        public Color LeafColor(TreeAsset asset, bool force)
        {
            if (force || !hasLeafColor)
            {
                leafColor = asset.GetLeafColor(leafColorVariation, leafColorRandom);
                hasLeafColor = true;
            }
            return leafColor;
        }
    }
}
