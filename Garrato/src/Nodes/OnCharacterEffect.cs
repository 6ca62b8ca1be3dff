/*
 * Fires flow when a status effect is added to or removed from a chosen character, optionally
 * narrowed by effect type and by who applied it. On graph start it hooks the character record's
 * spawn event and, if the character is already spawned, subscribes to its effect events at once;
 * graph stop undoes both. Each matching event stores the effect in a field that the value outputs
 * read, then calls the add or remove output. Changing the character input reruns the stop and
 * start hooks, so the subscriptions follow whatever record the reference now resolves to.
 */
using Garrato;
using Garrato.Questing;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using System.Collections.Generic;
using Garrato.RecordSystem;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Character Status Effect")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnCharacterEffect : RaltadexFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();

        public bool enableEffectFilter;
        [ShowIf(nameof(enableEffectFilter), 1)]
        public List<StatusEffectData> effectFilter = new List<StatusEffectData>();
        [ShowIf(nameof(enableEffectFilter), 1)]
        public ListCompareMethodUtility.SingleListCompareMethod compareMethod;

        public bool enableCharacterFilter;
        [ShowIf(nameof(enableCharacterFilter), 1)]
        public CharacterGraphRef characterFilter = new CharacterGraphRef();

        private FlowOutput onAdd;
        private FlowOutput onRemove;

        /// <summary>
        /// Last effect that passed the filters. The Applier Character and Status Effect outputs
        /// read it, and it stays null until the first matching event.
        /// </summary>
        private StatusEffectInstance currentEffect;

        public override void OnGraphStarted()
        {
            var record = character.GetRecord(this);
            if (record != null)
            {
                record.OnCharacterSpawn += OnSpawn;
                // Handles a character that is already spawned when the graph starts, not just
                // spawns that happen later.
                if (record.SpawnedCharacter != null)
                {
                    OnSpawn(record.SpawnedCharacter);
                }
            }
        }

        public override void OnGraphStoped()
        {
            var record = character.GetRecord(this);
            if (record != null)
            {
                record.OnCharacterSpawn -= OnSpawn;
                if (record.SpawnedCharacter != null)
                {
                    record.SpawnedCharacter.OnStatusEffectAdd -= OnStatusEffectAdd;
                    record.SpawnedCharacter.OnStatusEffectRemove -= OnStatusEffectRemove;
                }
            }
        }

        /// <summary>
        /// Passed to the character port registration as its callback. It runs the stop and start
        /// hooks in that order, dropping and re-adding the subscriptions for the record the
        /// reference resolves to now.
        /// </summary>
        private void Refresh(Flow flow)
        {
            OnGraphStoped();
            OnGraphStarted();
        }

        private bool PassesFilter(StatusEffectInstance instance)
        {
            // An empty list turns off the effect check even when the filter is switched on.
            if (enableEffectFilter && effectFilter.Count > 0)
            {
                if (!ListCompareMethodUtility.Check(effectFilter, instance.statusEffect, compareMethod))
                {
                    return false;
                }
            }

            if(enableCharacterFilter)
            {
                // The effect's applier must be the character the filter resolves to, and that
                // character is looked up again on every event.
                if (instance.ApplierCharacter != characterFilter.GetCharacter(this))
                {
                    return false;
                }
            }

            return true;
        }

        private void OnSpawn(CharacterBase character)
        {
            // Removing before adding keeps a character from getting the handlers twice when it
            // spawns again or Refresh runs.
            character.OnStatusEffectAdd -= OnStatusEffectAdd;
            character.OnStatusEffectAdd += OnStatusEffectAdd;

            character.OnStatusEffectRemove -= OnStatusEffectRemove;
            character.OnStatusEffectRemove += OnStatusEffectRemove;
        }

        private void OnStatusEffectAdd(StatusEffectInstance instance)
        {
            if(!PassesFilter(instance))
            {
                return;
            }
            currentEffect = instance;
            onAdd.Call(new Flow());
        }

        private void OnStatusEffectRemove(StatusEffectInstance instance)
        {
            if (!PassesFilter(instance))
            {
                return;
            }
            currentEffect = instance;
            onRemove.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character", Refresh);

            onAdd = AddFlowOutput("On Status Effect Add");
            onRemove = AddFlowOutput("On Status Effect Remove");

            AddValueOutput("Character", GetCharacter);
            AddValueOutput("Applier Character", () => currentEffect.ApplierCharacter);
            AddValueOutput("Status Effect", () => currentEffect);
        }
        
        CharacterBase GetCharacter()
        {
            return character.GetCharacter(this);
        }
    }
}
