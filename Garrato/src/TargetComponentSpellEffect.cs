/*
 * Targets a scene Component of a configured type within a level-scaled distance. On cast it plays
 * a select effect and fires a named sub-spell. Aiming, target refresh and hold callbacks come from
 * TargetGenericSpellEffect; this class supplies the targetter, the type filter and the cast
 * action.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TargetComponentSpellEffect : TargetGenericSpellEffect<Component>
    {
        public LeveledFloat targetDistance = new LeveledFloat(3);

        public System.Type componentType;

        public VisualEffect onHoldStartEffect = new VisualEffect();
        public VisualEffect onHoldStopEffect = new VisualEffect();
        public VisualEffect onHoldLoopEffect = new VisualEffect();
        public VisualEffect onSelectEffect = new VisualEffect();

        public string triggerSubspellOnSelect;
        public bool subcastPositionAtTarget;
        public bool subcastRotationUp;

        public bool enableSpellColoring;

        protected override float TargetDistance => targetDistance.GetValue(Level);

        /// <summary>
        /// Passing null to SetColor leaves the targetting visuals uncolored when spell coloring is
        /// off.
        /// </summary>
        protected override SpellEffectUtilities.GenericTargetter<Component> CreateTargetter()
        {
            var targetter = new SpellEffectUtilities.GenericTargetter<Component>();
            targetter.SetColor(enableSpellColoring ? spellData.Color : null);
            targetter.SetVisualEffects(onHoldStartEffect, onHoldStopEffect, onHoldLoopEffect);
            return targetter;
        }

        protected override void OnHoldTargetStart(Component target)
        {

        }

        protected override void OnHoldTargetStop(Component target)
        {

        }

        /// <summary>
        /// The sub-spell origin is the target's position or the owner's camera position, and its
        /// direction is world up or the camera direction, each chosen by its flag. The sub-spell is
        /// looked up by triggerSubspellOnSelect on the owning SpellInstance.
        /// </summary>
        protected override void OnCastTarget(Component target)
        {
            onSelectEffect.PlayEffect(target.transform.position);
            var position = subcastPositionAtTarget ? target.gameObject.transform.position : Owner.CameraPosition;
            var direction = subcastRotationUp ? Vector3.up : Owner.CameraDirection;
            spellInstance.GetSubSpell(triggerSubspellOnSelect).ForceCast(spellInstance, position, direction);
        }

        /// <summary>
        /// IsAssignableFrom also accepts subclasses of componentType, so a filter on a base type
        /// matches every derived component.
        /// </summary>
        protected override bool AllowTarget(Component target)
        {
            return componentType.IsAssignableFrom(target.GetType());
        }
    }
}
