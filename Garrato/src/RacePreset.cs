using System;
using System.Collections.Generic;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A race choice of the character creation screen: the character data it starts from, its text,
    /// its skill bonuses and the face assets offered per gender.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Character/Race Preset")]
    public class RacePreset : ScriptableObject
    {
        /// <summary>
        /// A bonus (or, when negative, a malus) to the base value of one skill, by stat id.
        /// </summary>
        [Serializable]
        public class StatModifier
        {
            public string stat;
            public int modifier;
        }

        /// <summary>
        /// One selectable face asset (hair, beard, brows, horns or tusks).
        /// </summary>
        [Serializable]
        public class AssetSelection
        {
            public ClothingAsset clothingAsset;
        }

        /// <summary>
        /// The face assets one gender can pick from; a slider index chooses the entry.
        /// </summary>
        [Serializable]
        public class RaceAssetSelections
        {
            public List<AssetSelection> hairs = new List<AssetSelection>();
            public List<AssetSelection> beards = new List<AssetSelection>();
            public List<AssetSelection> brows = new List<AssetSelection>();
            public List<AssetSelection> horns = new List<AssetSelection>();
            public List<AssetSelection> tusks = new List<AssetSelection>();
        }

        public string raceName;
        /// <summary>
        /// Shown on the creation screen after colour codes are applied.
        /// </summary>
        [TextArea]
        public string description;
        /// <summary>
        /// The new character is created as a child of this data; its complex race resolves the
        /// race by age and gender.
        /// </summary>
        public CharacterData characterData;
        public StatModifier[] skillModifiers = new StatModifier[0];
        public bool showHorns;
        public bool showTusk;
        public RaceAssetSelections maleSelections = new RaceAssetSelections();
        public RaceAssetSelections femaleSelections = new RaceAssetSelections();
    }
}
