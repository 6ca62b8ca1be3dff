/*
 * Changes the maximum of one of the target character's capped stats (health, mana, stamina or
 * breath) while the effect lasts. CreateState adds a stat mod to that maximum and keeps the ID it
 * returns. It can also refill the stat to the new maximum. Remove deletes the mod by that ID, so
 * the effect removes only its own change.
 */
using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    public class ModMaxStatEffect : Effect
    {
        /// <summary>
        /// Reuses the stat enum from ModPerSecondEffect. Any value other than health, mana or
        /// stamina is treated as breath.
        /// </summary>
        public ModPerSecondEffect.StatType type;
        public LeveledFloat modification = new LeveledFloat(1, 1);
        public bool addition = true;

        public bool fillStat;

        /// <summary>
        /// Set in CreateState and needed by Remove; it stays null if CreateState returned early.
        /// </summary>
        string modID;

        public override void CreateState()
        {
            if (TargetCharacter == null) { return; }

            // The value is fixed at the level current at creation; the mod adds or multiplies
            // depending on addition.
            CharStatMod stat = new CharStatMod(addition ? CharStatMod.ModType.ADDITION : CharStatMod.ModType.MULTIPLICATION, modification.GetValue(Level), null);
            // Labels the mod with the status effect's name.
            stat.tooltip = statusEffectData.statusEffectName;

            modID = GetStat(TargetCharacter).MaximumValue.AddMod(stat);

            if (fillStat)
            {
                // Example: with a maximum of 100 and an additive 20, the stat is set to 120.
                GetStat(TargetCharacter).Value = GetStat(TargetCharacter).MaximumValue.Value;
            }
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
            if (TargetCharacter == null) { return; }
            GetStat(TargetCharacter).MaximumValue.RemoveMod(modID);

        }

        /// <summary>
        /// Maps the enum to the stat object; the final else catches every remaining value.
        /// </summary>
        private CharMaxedStatValue GetStat(CharacterBase character)
        {
            if (type == ModPerSecondEffect.StatType.Health)
            {
                return character.Stats.health;
            }
            else if (type == ModPerSecondEffect.StatType.Mana)
            {
                return character.Stats.mana;
            }
            else if (type == ModPerSecondEffect.StatType.Stamina)
            {
                return character.Stats.stamina;
            }
            else
            {
                return character.Stats.breath;
            }
        }
    }
}
