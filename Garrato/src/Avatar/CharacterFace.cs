/*
 * A face asset made of a fixed list of face clothing plus several weighted lists, each offering
 * alternatives with integer weights under one color category. Random generation picks one entry
 * per weighted list. The index getters map between a chosen asset and its position, so a choice
 * can be stored as one index per list and rebuilt later. The getters that take a list index clamp
 * it to the first or last list instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrato.Avatar
{
    [CreateAssetMenu(menuName = "Garrato/Avatar/Face")]
    public class CharacterFace : ScriptableObject
    {
        [SerializeField] private List<FaceClothing> faceAssets;
        [SerializeField] private List<WeightedClothingAssetList> weightedFaceAssets;

        /// <summary>
        /// Keeps the caller's list reference, so later changes the caller makes to that list show
        /// up here.
        /// </summary>
        public void SetFaceAssets(List<FaceClothing> faceAssets)
        {
            this.faceAssets = faceAssets;
        }

        public List<FaceClothing> GetFaceAssets()
        {
            return faceAssets;
        }
        
        public List<WeightedClothingAssetList> GetAllWeightedFaceAssets()
        {
            return weightedFaceAssets;
        }
        
        /// <summary>
        /// Returns one entry per weighted list in list order, so position i matches list i. An
        /// entry is null when that list is empty or its weights sum to zero.
        /// </summary>
        public List<FaceClothing> GetRandomWeightedFaceAssets()
        {
            var randomWeightedAssets = new List<FaceClothing>();
            foreach (var weightedFace in weightedFaceAssets)
            {
                randomWeightedAssets.Add(weightedFace.GetRandom());
            }

            return randomWeightedAssets;
        }

        /// <summary>
        /// Returns -1 when there are no lists, when the asset is null, or when the asset is not in
        /// the list. With 3 lists, listIndex 5 searches list 2 and -1 searches list 0.
        /// </summary>
        public int GetWeightedAssetIndex(ClothingAsset asset, int listIndex)
        {
            if (weightedFaceAssets.Count == 0)
            {
                return -1;
            }

            if (asset == null)
            {
                return -1;
            }

            if (listIndex >= weightedFaceAssets.Count)
            {
                return weightedFaceAssets[^1].GetIndex(asset);
            }
            
            if (listIndex < 0)
            {
                return weightedFaceAssets[0].GetIndex(asset);
            }

            return weightedFaceAssets[listIndex].GetIndex(asset);
        }
        
        /// <summary>
        /// Uses the same clamping as GetWeightedAssetIndex. It returns None only when there are no
        /// weighted lists.
        /// </summary>
        public FaceColor GetWeightedAssetColor(int listIndex)
        {
            if (weightedFaceAssets.Count == 0)
            {
                return FaceColor.None;
            }

            if (listIndex >= weightedFaceAssets.Count)
            {
                return weightedFaceAssets[^1].color;
            }

            if (listIndex < 0)
            {
                return weightedFaceAssets[0].color;
            }

            return weightedFaceAssets[listIndex].color;
        }
        
        /// <summary>
        /// Null when there are no lists, or when weightedAssetIndex falls outside the chosen list.
        /// </summary>
        public ClothingAsset GetWeightedAsset(int listIndex, int weightedAssetIndex)
        {
            return GetWeightedAssetInfo(listIndex)?.GetAsset(weightedAssetIndex);
        }
        
        /// <summary>
        /// Clamps like the other getters: with 2 lists, index 9 gives list 1 and index -3 gives
        /// list 0.
        /// </summary>
        public WeightedClothingAssetList GetWeightedAssetInfo(int listIndex)
        {
            if (weightedFaceAssets.Count == 0)
            {
                return null;
            }

            if (listIndex >= weightedFaceAssets.Count)
            {
                return weightedFaceAssets[^1];
            }

            if (listIndex < 0)
            {
                return weightedFaceAssets[0];
            }
            
            return weightedFaceAssets[listIndex];
        }

        public enum FaceColor
        {
            None,
            Hair,
            Horn,
            Skin,
            Teeth,
        }
        
        [Serializable]
        public class FaceClothing
        {
            public FaceColor color;
            public ClothingAsset asset;

            public FaceClothing(ClothingAsset asset, FaceColor color)
            {
                this.asset = asset;
                this.color = color;
            }
        }

        [Serializable]
        public class WeightedClothingAssetList
        {
            public string name;
            public FaceColor color;
            [SerializeField] private List<ClothingAssetRandom> assets;
            public List<ClothingAssetRandom> Assets => assets;
            public int Count => assets.Count;

            public ClothingAsset GetAsset(int index)
            {
                if (index >= assets.Count || index < 0)
                {
                    return null;
                }

                return assets[index].asset;
            }
            
            /// <summary>
            /// When the same asset appears twice, the first position is returned.
            /// </summary>
            public int GetIndex(ClothingAsset asset)
            {
                int index = 0;
                foreach (var weightedAsset in assets)
                {
                    if (weightedAsset.asset == asset)
                    {
                        return index;
                    }

                    index++;
                }

                return -1;
            }
            
            /// <summary>
            /// With weights 3 and 1 the total is 4, and the int overload of Range rolls 0 to 3.
            /// Rolls 0–2 fall in [0,3) and pick the first asset. Roll 3 falls in [3,4) and picks
            /// the second.
            /// </summary>
            public FaceClothing GetRandom()
            {
                var totalWeight = assets.Sum(w => w.weight);
                var roll = UnityEngine.Random.Range(0, totalWeight);
                var index = 0;
                for (var i = 0; i < assets.Count; i++)
                {
                    if (roll >= index && roll < assets[i].weight + index)
                    {
                        return new FaceClothing(assets[i].asset, color);
                    }
                    
                    index += assets[i].weight;
                }

                // Reached when the list is empty or the weights sum to zero, because a roll of 0
                // then never satisfies roll < weight + index.
                return null;
            }

            [Serializable]
            public class ClothingAssetRandom
            {
                public ClothingAsset asset;
                public int weight;
            }
        }
    }
}
