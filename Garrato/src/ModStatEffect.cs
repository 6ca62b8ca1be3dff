/*
 * Adds a stat modifier for the lifetime of the effect. CreateState builds a flat or percentage
 * CharStatMod from the leveled value, adds it to the chosen stat and keeps the ID it gets back,
 * which Remove uses to take the same modifier off.
 */
using UnityEngine;

namespace Garrato
{
    public class ModStatEffect : Effect
    {
        public LeveledFloat modification = new LeveledFloat(1f);
        public StatType stat;
        public bool addition = true;
        /// <summary>
        /// ID returned by AddMod; it stays unset when there was no target at creation.
        /// </summary>
        string modID;

        public override void CreateState()
        {
            if (TargetCharacter == null)
                return;

            // Flat amounts are rounded up, e.g. 2.3 becomes 3; percentage amounts are used as they
            // are.
            CharStatMod statMod = new CharStatMod(addition ? CharStatMod.ModType.Add : CharStatMod.ModType.Percent, addition ? Mathf.Ceil(modification.GetValue(Level)) : modification.GetValue(Level));
            statMod.tooltip = statusEffectData.statusEffectName;
            modID = stat.GetStat(TargetCharacter).AddMod(statMod);
        }

        public override float GetAIValue(float level, StatusEffectData.AIStatusEffectType type, IEffectable target = null)
        {
            return 0f;
        }

        public override void Update()
        {

        }

        public override void Remove()
        {
            if (TargetCharacter != null)
            {
                stat.GetStat(TargetCharacter).RemoveMod(modID);
            }
        }
    }
}
