/*
 * Holds timed slides with optional voice clips, gated by quest conditions. PassesConditions
 * requires every referenced condition asset, checked with its invert flag, and then every inline
 * quest variable condition to pass. It returns false at the first failure, and empty lists pass.
 */
using ParadoxNotion;
using System.Collections.Generic;
using UnityEngine;
using Garrato.Questing;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Slideset")]
    public class SlidesetAsset : ScriptableObject
    {
        /// <summary>
        /// Shared condition groups, each checked with its own invert flag.
        /// </summary>
        public List<SlidesetConditionAsset.SlidesetConditionAssetContainer> conditionAssets;
        public List<SlidesetCondition> conditions;
        public List<SlidesetSlide> slides;
        
        public bool PassesConditions()
        {
            foreach (var container in conditionAssets)
            {
                if (!container.asset.PassesConditions(container.invert))
                {
                    return false;
                }
            }
            
            foreach (SlidesetCondition condition in conditions)
            {
                if (!condition.PassesCondition())
                {
                    return false;
                }
            }

            return true;
        }

        [System.Serializable]
        public class SlidesetCondition
        {
            public QuestData quest;
            public string questVariable;
            public QuestVariable.QuestVariableType variableType;
            public CompareMethod compareMethod;
            public float compareValue;
            public bool inverted;

            /// <summary>
            /// Reads the named variable from the quest's instance and compares numeric values
            /// against compareValue with compareMethod, flipping the result when inverted is set. A
            /// missing variable or an unsupported type logs an error and fails whatever inverted
            /// says.
            /// </summary>
            public bool PassesCondition()
            {
                object value = WorldSingleton<QuestManager>.Instance.GetQuestInstance(quest).GetVariable(questVariable);
                if (value == null)
                {
                    Debug.LogError("Slidesets :: Cannot find variable '" + questVariable + "' in quest " + quest.questID);
                    return false;
                }

                if (value is int)
                {
                    var intVal = (int) value;
                    return OperationTools.Compare(intVal, compareValue, compareMethod) != inverted;
                }
                else if (value is float)
                {
                    var floatVal = (float) value;
                    return OperationTools.Compare(floatVal, compareValue, compareMethod) != inverted;
                }
                else if (value is bool)
                {
                    var boolVal = (bool) value;
                    // Booleans ignore compareMethod and compareValue. The condition passes when
                    // the value differs from inverted, so false with inverted set passes.
                    return (boolVal == inverted) == false;
                }
                else
                {
                    Debug.LogError(string.Format("Slidesets :: Variable '{0}' is of type {1}, which is not supported", questVariable, value.GetType()));
                    return false;
                }
            }
            
        }
        
        [System.Serializable]
        public class SlidesetSlide
        {
            public float slideTime;
            public Sprite slide;

            public float voiceStartDelay;
            public RaltadexAudioClip voiceClip;
        }
    }
}
