using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// This data describes how a character's overhead display should render health information and a character's name if available.
    /// </summary>
    public class HealthbarUIData
    {
        public string name;
        public float health;
        /// <summary>
        /// -1 means no level.
        /// </summary>
        public int level = -1;

        public bool display = true;

    }
}
