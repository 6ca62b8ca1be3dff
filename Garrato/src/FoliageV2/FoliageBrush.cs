/*
 * A named, serializable set of foliage assets, each with a colour variant, weight and scale, that
 * can be duplicated or sampled at random.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Garrato.FoliageV2
{
    [System.Serializable]
    public class FoliageBrush
    {
        [System.Serializable]
        public struct AssetBrush
        {
            public ScriptableObject asset;
            public int colorVariant;
            public float weight;
            public float scale;

            /// <summary>
            /// The as cast yields null when the referenced asset does not implement IFoliageAsset.
            /// </summary>
            public IFoliageAsset FoliageAsset { get => asset as IFoliageAsset; }
        }

        public string name;

        public List<AssetBrush> assets;

        private Texture2D thumbnail;


        /// <summary>
        /// The copy gets its own list, so later edits to either list leave the other unchanged, but
        /// asset references are shared and the thumbnail is not set.
        /// </summary>
        public FoliageBrush Copy()
        {
            FoliageBrush copy = new FoliageBrush();
            copy.name = name;
            copy.assets = new List<AssetBrush>();
            for (int i = 0; i < assets.Count; i++)
            {
                copy.assets.Add(assets[i]);
            }

            return copy;
        }

        /// <summary>
        /// Every entry is equally likely, and weight plays no part; an empty list makes the
        /// indexing throw.
        /// </summary>
        public AssetBrush GetRandomAsset()
        {
            int r = Random.Range(0, assets.Count);

            return assets[r];
        }
    }
}
