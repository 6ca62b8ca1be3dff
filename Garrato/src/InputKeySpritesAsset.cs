using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Key icons for prompts and tutorials: one sprite per key code.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/UI/Input Key Sprites")]
    public class InputKeySpritesAsset : ScriptableObject
    {
        [Serializable]
        public class KeySprite
        {
            public KeyCode key;
            public Sprite sprite;
        }

        public List<KeySprite> keySprites = new List<KeySprite>();

        /// <summary>
        /// The sprite for a key, or null when the asset has none.
        /// </summary>
        public Sprite GetSprite(KeyCode key)
        {
            foreach (KeySprite keySprite in keySprites)
            {
                if (keySprite.key == key) return keySprite.sprite;
            }
            return null;
        }

        /// <summary>
        /// Short readable name of a key, e.g. "1" for Alpha1 and "LMB" for Mouse0.
        /// </summary>
        public static string GetKeyName(KeyCode key)
        {
            string name = key.ToString();
            if (name.StartsWith("Alpha") && name.Length == 6) return name.Substring(5);
            switch (key)
            {
                case KeyCode.Mouse0: return "LMB";
                case KeyCode.Mouse1: return "RMB";
                case KeyCode.Mouse2: return "MMB";
                case KeyCode.Escape: return "Esc";
                default: return name;
            }
        }
    }
}
