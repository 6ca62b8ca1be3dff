/*
 * Pairs a spell with a leveled level value, and GetLeveledSpell turns the pair into a
 * LeveledSpellData holding one concrete level.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class LeveledLeveledSpellData 
    {
        [SerializeField]
        public SpellData spellData;

        [SerializeField]
        public LeveledInt level = new LeveledInt(1, 0);

        /// <summary>
        /// Resolves the stored LeveledInt at the given level and copies the same SpellData
        /// reference into the result.
        /// </summary>
        public LeveledSpellData GetLeveledSpell(int level)
        {
            return new LeveledSpellData() { spellData = spellData, level = this.level.GetValue(level) };
        }
    }
}
