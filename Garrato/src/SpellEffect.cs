using System;
using System.Collections.Generic;
using UnityEngine;



namespace Garrato
{
    /// <summary>
    /// Base for one spell's behaviour. Init must run before any other member, since Level, Owner
    /// and spellData read the instance it stores.
    /// </summary>
    [Serializable]
    public abstract class SpellEffect
    {
        // References
        protected SpellInstance spellInstance;
        protected SpellData spellData;
        protected float Level => spellInstance.Level;
        protected CharacterBase Owner => spellInstance.Owner;
        public SpellData.SpellQuickMode quickMode;
        /// <summary>
        /// Keeps the instance and its SpellData; overrides should call this first so the protected
        /// references are set.
        /// </summary>
        public virtual void Init(SpellInstance instance)
        {
            spellInstance = instance;
            spellData = instance.SpellData;
        }
        public virtual void OnUnsheath() { }
        public virtual void OnSheath() { }
        public virtual bool CanCastSpell() => true;
        /// <summary>
        /// Called when the user is hovering over the spell in the spell selection menu or off it.
        /// </summary>
        public virtual void OnHoverStateChange(bool hovered, float level) { }
        /// <summary>
        /// Called when logbook or similar is populated with the tooltip text.
        /// </summary>
        public virtual Dictionary<LeveledStatusEffect, string> GetStatusEffectTooltips(float level)
        {
            // dictionary of statuseffect, string tooltip
            Dictionary<LeveledStatusEffect, string> statusReferences = new Dictionary<LeveledStatusEffect, string>();
            // Returns an empty dictionary rather than null, so callers can enumerate the result
            // without a check.
            return statusReferences;
        }

        /// <summary>
        /// Called when the player performs a left mouse button attack.
        /// </summary>
        public virtual void OnHandAttack(bool isHardAttack)
        {
            // The ray starts at the spell's visual attach point and points along the owner's aim,
            // so effects spawn from the hand rather than the body centre.
            Ray casterRay = GetCasterDirection();
            ForceCast(casterRay.origin, casterRay.direction);
        }

        /// <summary>
        /// Called when the spell should cast without the character launching any particular attack animation
        /// </summary>
        public virtual void OnQuickAttack()
        {
            // Most spells have no dedicated quick attack, so we just forward to the hand attack
            OnHandAttack(false);
        }
        public virtual void OnHandAimStart() { }
        public virtual void OnHandAimStop(bool attackSuccess) { }
        public virtual void ForceCast(Vector3 position, Vector3 direction) { }
        public virtual void Destroy() { }
        /// <summary>
        /// Zero means no preference; derived spells return their own score, and -1 marks a target
        /// that must not be chosen.
        /// </summary>
        public virtual float GetAIValue(float level, CharacterBase caster, IEffectable target = null) { return 0f; }
        protected virtual Ray GetCasterDirection()
        {
            Vector3 position = spellInstance.GetVisualAttachPoint().position;
            Vector3 direction = Owner.GetAimDirection();
            return new Ray(position, direction);
        }
    }
}
