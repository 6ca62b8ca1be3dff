/*
 * Counts deaths in a quest character group and fires once, when the count reaches either every
 * member or a set target. In record-list mode, graph start counts members that are already dead or
 * unresolved and hooks the death event of each living one. In filter mode it hooks the global
 * death event instead and lets the group decide which deaths count. Graph stop removes whichever
 * hooks the mode used.
 */
using Garrato.Questing;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.RecordSystem;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Counted Character Group Death")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnCountedCharacterGroupDeath : RaltadexFlowNode
    {
        [QuestObjectFilter(typeof(CharacterGroupQuestObject))]
        public QuestObjectGraphRef characterGroupObject = new QuestObjectGraphRef();

        public bool countAll = true;

        [ShowIf(nameof(countAll), 0)]
        public BBParameter<int> targetCount;

        private CharacterGroupQuestObject questObject;
        private FlowOutput onDeath;
        /// <summary>
        /// Dead or unresolved records are counted at start. With 5 records and 2 already dead the
        /// count starts at 2, so counting all needs 3 more deaths.
        /// </summary>
        private int currentCount;

        /// <summary>
        /// Once set, later deaths are ignored and the output is not called again.
        /// </summary>
        private bool hasTriggered;

        public override void OnGraphStarted()
        {
            questObject = characterGroupObject.GetObject<CharacterGroupQuestObject>(this);

            if (questObject == null)
            {
                return;
            }

            if (!questObject.recordListMode)
            {
                // Counting all compares against the record list's total, so filter mode only
                // allows a target count.
                if (countAll)
                {
                    Debug.LogError("Cannot count ALL characters death in 'filter mode'");
                    return;
                }
                Debug.LogError("Currently non record list mode does not support On Counted Group Death.");
                currentCount = 0;
                WorldSingleton<CharacterManager>.Instance.OnDeath += OnAnyCharacterDeath;
                return;
            }

            currentCount = 0;
            for (int i = 0; i < questObject.characterRecords.Count; i++)
            {
                var record = questObject.characterRecords[i].record.GetRecord<CharacterRecord>();
                if (record != null && !record.IsDead)
                {
                    record.OnCharacterDeath += OnCharacterDeath;
                }
                else
                {
                    currentCount++;
                }
            }
        }

        public override void OnGraphStoped()
        {
            if (questObject == null)
            {
                return;
            }

            if (!questObject.recordListMode)
            {
                WorldSingleton<CharacterManager>.Instance.OnDeath -= OnAnyCharacterDeath;
                return;
            }

            for (int i = 0; i < questObject.characterRecords.Count; i++)
            {
                var record = questObject.characterRecords[i].record.GetRecord<CharacterRecord>();
                if (record != null)
                {
                    record.OnCharacterDeath -= OnCharacterDeath;
                }
            }
        }

        void OnAnyCharacterDeath(CharacterBase character, DamageContext context)
        {
            // Used in filter mode: deaths of characters outside the group's filter are dropped
            // before counting.
            if (questObject == null || !questObject.PassesFilter(character))
            {
                return;
            }
            OnCharacterDeath(character, context);
        }

        private void OnCharacterDeath(CharacterBase character, DamageContext context)
        {
            if (hasTriggered)
            {
                return;
            }
            currentCount++;

            // The && operator binds tighter than ||, so this reads as either counting all and
            // reaching the record total, or counting to a target and reaching targetCount.
            if (countAll && currentCount >= questObject.characterRecords.Count ||
                !countAll && currentCount >= targetCount.value)
            {
                onDeath.Call(new Flow());
                hasTriggered = true;
            }
        }

        protected override void RegisterPorts()
        {
            onDeath = AddFlowOutput("On Count Reached");
        }
    }
}
