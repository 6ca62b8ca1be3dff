/*
 * A reusable group of slideset conditions. With invert off, every condition must pass; with invert
 * on, every condition must fail, which is not the negation of the whole group. An empty group
 * passes either way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Slideset Condition")]
    public class SlidesetConditionAsset : ScriptableObject
    {
        [SerializeField] private List<SlidesetAsset.SlidesetCondition> conditions;
        
        public bool PassesConditions(bool invert)
        {
            foreach (SlidesetAsset.SlidesetCondition condition in conditions)
            {
                if (condition.PassesCondition() == invert)
                {
                    return false;
                }
            }

            return true;
        }

        [System.Serializable]
        public class SlidesetConditionAssetContainer
        {
            public SlidesetConditionAsset asset;
            public bool invert;
        }
    }
    
}
