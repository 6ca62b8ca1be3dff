using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// A passive bonus. The stats controller instantiates each perk per character and registers
    /// it; subclasses hook into the character there (e.g. damage modifiers) and must undo exactly
    /// that in UnregisterPerk.
    /// </summary>
    public class Perk : ScriptableObject
    {
        public string perkName;
        [TextArea]
        public string description;
        public Sprite icon;

        public virtual void RegisterPerk(CharacterBase character) { }
        public virtual void UnregisterPerk(CharacterBase character) { }
    }
}
