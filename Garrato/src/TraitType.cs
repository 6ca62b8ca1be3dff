using System.Text.RegularExpressions;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A character trait. Characters store the ids of their traits (CharacterStatsController.traits)
    /// and game logic asks HasTrait(id).
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Character/Trait Type")]
    public class TraitType : ScriptableObject
    {
        public string id;
        public string traitName;
        /// <summary>
        /// May name stats in braces, e.g. "Bonus of {strength}", which GetDescription fills in.
        /// </summary>
        [TextArea]
        public string description;
        public Sprite icon;

        /// <summary>
        /// The description with each {statId} replaced by the current value of that attribute or
        /// skill; unknown ids are left as written.
        /// </summary>
        public string GetDescription(CharStatList attributes, CharStatList skills)
        {
            if (string.IsNullOrEmpty(description))
            {
                return "";
            }
            return Regex.Replace(description, @"\{([A-Za-z0-9_]+)\}", match =>
            {
                string statId = match.Groups[1].Value;
                if (attributes != null && attributes.stats.ContainsKey(statId))
                {
                    return Mathf.RoundToInt(attributes.stats[statId].Value).ToString();
                }
                if (skills != null && skills.stats.ContainsKey(statId))
                {
                    return Mathf.RoundToInt(skills.stats[statId].Value).ToString();
                }
                return match.Value;
            });
        }
    }
}
