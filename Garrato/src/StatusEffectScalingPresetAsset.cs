/*
 * Asset that turns one input level into a LeveledStatusEffect: both its level and its lifetime are
 * read from leveled values at that input level, and the stack mode is passed along.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Garrato/Status Effect Scaling Preset")]
    public class StatusEffectScalingPresetAsset : ScriptableObject
    {
        [SerializeField]
        public LeveledFloat level;
        [SerializeField]
        public LeveledFloat lifetime;
        [SerializeField]
        public StatusEffectData.StackMode stackMode;

        /// <summary>
        /// this.level is the leveled field, and the plain level is the input; for example, an input
        /// of 3 looks up both the status level and the lifetime at 3.
        /// </summary>
        public LeveledStatusEffect CreatedLeveledStatusEffect(StatusEffectData statusEffectData, float level)
        {
            return new LeveledStatusEffect(statusEffectData, this.level.GetValue(level), lifetime.GetValue(level), stackMode);
        }
    }
}
