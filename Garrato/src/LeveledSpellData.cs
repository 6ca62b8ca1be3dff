/*
 * Plain serializable pair of a spell asset and a fixed integer level.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using UnityEngine;

namespace Garrato
{
    [Serializable]
    public class LeveledSpellData 
    {
        public SpellData spellData;
        public int level;
    }
}
