/*
 * Applies a status effect to a resolved character. The effect data, level and lifetime come from
 * value inputs, and an applier character can optionally be attached. Execute throws if the effect
 * data is null or the target cannot be resolved. When the target is a PlayerCharacter and
 * showMessage is set, a message naming the effect is sent.
 */
using System;
using Garrato.Questing;
using Garrato.RecordSystem;
using FlowCanvas;
using ParadoxNotion.Design;
using Garrato.UI;

namespace Garrato.Nodes
{
    [Category("Character"), Name("Add Status Effect"), ExecutionPriority(1)]
    public class AddStatusEffectNode : SimpleRaltadexFlowNode
    {
        public CharacterGraphRef characterReference = new CharacterGraphRef();

        /// <summary>
        /// When useApplier is false, ApplyEffect receives a null applier.
        /// </summary>
        public bool useApplier = false;
        [ShowIf("useApplier", 1)]
        public CharacterGraphRef applierReference = new CharacterGraphRef();

        public bool showMessage = true;
        /// <summary>
        /// This value is passed straight to ApplyEffect together with the visibility setting.
        /// </summary>
        public bool saveState = true;

        private ValueInput<StatusEffectData> statusEffectData;

        private ValueInput<float> level;
        private ValueInput<float> lifetime;


        public StatusEffectVisibility visibility = StatusEffectVisibility.ShowEverywhere;

        protected override void RegisterAdditionalPorts()
        {
            statusEffectData = AddValueInput<StatusEffectData>("Status Effect");
            level = AddValueInput<float>("Level");
            lifetime = AddValueInput<float>("Lifetime");
            
            // Both references get record ports whatever useApplier says. The applier reference is
            // read only when useApplier is set.
            characterReference.RegisterRecordPort("characterReference", this, "Character", null);
            applierReference.RegisterRecordPort("applierReference", this, "Applier", null);
        }

        protected override void Execute()
        {
            // Add effect to characters.

            if (statusEffectData.value == null)
                throw new Exception("Status effect data is null");

            CharacterBase target = characterReference.GetCharacter(this);

            CharacterBase applier = useApplier ? applierReference.GetCharacter(this) : null;

            if (target != null)
            {
                // Level and lifetime are read from their inputs at the moment the node executes
                // and wrapped with the data in a new LeveledStatusEffect.
                target.ApplyEffect(new LeveledStatusEffect(statusEffectData.value, level.value, lifetime.value), applier, visibility, saveState);

                // This check is a type test on the target, not a comparison with one player
                // instance.
                if (showMessage && target is PlayerCharacter)
                    MessagingSystem.SendLegacyMessage(new GenericMessage() { content = "'" + statusEffectData.value.statusEffectName + "' Effect Added" });
            }
            else
                throw new Exception("Character Reference 'characterReference' is null");
        }
    }
}
