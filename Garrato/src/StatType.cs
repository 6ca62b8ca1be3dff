using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Definition of one attribute or skill. Characters keep their values in CharStatList entries
    /// keyed by id; this asset gives the id its name, description and icon.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Character/Stat Type")]
    public class StatType : ScriptableObject
    {
        /// <summary>
        /// Key of the stat in CharAttributes / CharSkills (see CoreStats).
        /// </summary>
        public string id;
        public string statName;
        [TextArea]
        public string statDescription;
        public Sprite icon;
        public Color iconColor = Color.white;
        /// <summary>
        /// True for attributes (CharAttributes), false for skills (CharSkills).
        /// </summary>
        public bool isAttribute;

        /// <summary>
        /// This stat's value on the character, from its attributes or its skills.
        /// </summary>
        public CharStatValue GetStat(CharacterBase character)
        {
            return isAttribute ? character.Stats.attributes.GetStat(id) : character.Stats.skills.GetStat(id);
        }
    }
}
