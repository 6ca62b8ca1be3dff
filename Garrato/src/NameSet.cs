using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// One part of a race's names (e.g. first names or family names). A character name joins one
    /// generated part per name set with spaces.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Character/Name Set")]
    public class NameSet : ScriptableObject
    {
        /// <summary>
        /// Whole names to pick from.
        /// </summary>
        public List<string> names = new List<string>();
        /// <summary>
        /// Syllables combined into new names: one start, then optionally one end.
        /// </summary>
        public List<string> starts = new List<string>();
        public List<string> ends = new List<string>();

        /// <summary>
        /// Picks a whole name; with combineParts (or with no whole names) builds one from a start
        /// and an end syllable instead. Returns "" when the set is empty.
        /// </summary>
        public string Generate(bool combineParts)
        {
            bool hasParts = starts.Count > 0;
            if (names.Count > 0 && (!combineParts || !hasParts))
            {
                return names[Random.Range(0, names.Count)];
            }
            if (!hasParts)
            {
                return "";
            }
            string name = starts[Random.Range(0, starts.Count)];
            if (ends.Count > 0)
            {
                name += ends[Random.Range(0, ends.Count)];
            }
            return name.Length > 0 ? char.ToUpper(name[0]) + name.Substring(1) : name;
        }
    }
}
