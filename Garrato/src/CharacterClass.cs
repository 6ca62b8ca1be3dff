/*
 * Defines a character class as a menu-creatable asset holding its name, starting attributes, perks
 * and a sample character.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Character/Class")]
    public class CharacterClass : ScriptableObject
    {
        public string className;
        public CharAttributeDataList attributes;
        public List<Perk> perks;
        public CharacterData visualExample;
    }
}
