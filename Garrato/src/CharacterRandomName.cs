using System;
using System.Collections.Generic;

namespace Garrato
{
    /// <summary>
    /// A character's name that may be rolled from the race's name sets. Only the name string is
    /// saved (see CharacterRandomNameParameter).
    /// </summary>
    [Serializable]
    public class CharacterRandomName
    {
        public string name = "";

        public CharacterRandomName()
        {
        }

        public CharacterRandomName(string name)
        {
            this.name = name ?? "";
        }

        /// <summary>
        /// With generate, rolls a name from the race: one part per name set, joined with spaces.
        /// Otherwise, or without a race or name sets, the name stays empty.
        /// </summary>
        public CharacterRandomName(CharacterRace race, bool generate)
        {
            if (generate)
            {
                name = Generate(race);
            }
        }

        public static string Generate(CharacterRace race)
        {
            List<NameSet> nameSets = race != null ? race.nameSets.Get() : null;
            if (nameSets == null)
            {
                return "";
            }
            string result = "";
            foreach (NameSet nameSet in nameSets)
            {
                if (nameSet == null)
                {
                    continue;
                }
                string part = nameSet.Generate(false);
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                result += result.Length > 0 ? " " + part : part;
            }
            return result;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
