/*
 * An event node with separate flow outputs for spawn, despawn and death of characters in a
 * character group quest object. It also exposes the affected character and its NPC record as
 * values. In filter mode it subscribes to the CharacterManager events and drops characters that
 * fail PassesFilter. In record-list mode it subscribes directly to each listed record's events.
 * Stopping removes the same subscriptions, using the quest object cached at start.
 */
using Garrato.RecordSystem;
using Garrato.Questing;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;

namespace Garrato.Nodes
{
    [Category("Quest"), Name("On Character Group Spawn, Despawn, Death"), ExecutionPriority(1)]
    [ContextDefinedOutputs(typeof(Flow))]
    [Color("ff5c5c")]
    public class OnCharacterGroupSpawn : RaltadexFlowNode
    {
        [QuestObjectFilter(typeof(CharacterGroupQuestObject))]
        public QuestObjectGraphRef characterGroupObject = new QuestObjectGraphRef();

        private FlowOutput onSpawn;
        private FlowOutput onDespawn;
        private FlowOutput onDeath;

        /// <summary>
        /// The quest object is cached so that the filter handlers and OnGraphStoped work with the
        /// object resolved at start.
        /// </summary>
        private CharacterGroupQuestObject questObject;
        private NonPlayerCharacter currentCharacter;
        private NPCRecord currentRecord;

        public override void OnGraphStarted()
        {
            questObject = characterGroupObject.GetObject<CharacterGroupQuestObject>(this);

            // With no quest object nothing is subscribed, and the base start is skipped as well.
            // OnGraphStoped returns early in the same case.
            if (questObject == null)
                return;

            if (!questObject.recordListMode)
            {
                WorldSingleton<CharacterManager>.Instance.OnSpawn += OnAnyCharacterSpawn;
                WorldSingleton<CharacterManager>.Instance.OnDespawn += OnAnyCharacterDespawn;
                WorldSingleton<CharacterManager>.Instance.OnDeath += OnAnyCharacterDeath;
            }
            else
            {
                for (int i = 0; i < questObject.characterRecords.Count; i++)
                {
                    // Entries that do not resolve to a CharacterRecord are skipped, both here and
                    // when unsubscribing.
                    var charRec = questObject.characterRecords[i].record.GetRecord<CharacterRecord>();
                    if (charRec != null)
                    {
                        charRec.OnCharacterSpawn += OnCharacterSpawn;
                        charRec.OnCharacterDespawn += OnCharacterDespawn;
                        charRec.OnCharacterDeath += OnCharacterDeath;
                    }
                }
            }

            base.OnGraphStarted();
        }

        public override void OnGraphStoped()
        {
            // This mirrors the start: the same mode decides which events the handlers are removed
            // from.
            if (questObject == null)
                return;

            if (!questObject.recordListMode)
            {
                WorldSingleton<CharacterManager>.Instance.OnSpawn -= OnAnyCharacterSpawn;
                WorldSingleton<CharacterManager>.Instance.OnDespawn -= OnAnyCharacterDespawn;
                WorldSingleton<CharacterManager>.Instance.OnDeath -= OnAnyCharacterDeath;
            }
            else
            {
                for (int i = 0; i < questObject.characterRecords.Count; i++)
                {
                    var charRec = questObject.characterRecords[i].record.GetRecord<CharacterRecord>();
                    if (charRec != null)
                    {
                        charRec.OnCharacterSpawn -= OnCharacterSpawn;
                        charRec.OnCharacterDespawn -= OnCharacterDespawn;
                        charRec.OnCharacterDeath -= OnCharacterDeath;
                    }
                }
            }

            base.OnGraphStoped();
        }

        private void OnAnyCharacterSpawn(CharacterBase character)
        {
            // Global events report every character, so only those passing the group filter are
            // forwarded.
            if (questObject == null || !questObject.PassesFilter(character))
                return;

            OnCharacterSpawn(character);
        }

        private void OnAnyCharacterDespawn(CharacterBase character)
        {
            if (questObject == null || !questObject.PassesFilter(character))
                return;

            OnCharacterDespawn(character);
        }

        private void OnAnyCharacterDeath(CharacterBase character, DamageContext context)
        {
            if (questObject == null || !questObject.PassesFilter(character))
                return;

            OnCharacterDeath(character, context);
        }

        private void OnCharacterSpawn(CharacterBase character)
        {
            // The casts require every reported character to be a NonPlayerCharacter whose Record
            // is an NPCRecord. Any other type throws InvalidCastException before the flow fires.
            currentCharacter = (NonPlayerCharacter)character;
            currentRecord = (NPCRecord)currentCharacter.Record;
            this.onSpawn.Call(new Flow());
        }

        private void OnCharacterDespawn(CharacterBase character)
        {
            currentCharacter = (NonPlayerCharacter)character;
            currentRecord = (NPCRecord)currentCharacter.Record;
            this.onDespawn.Call(new Flow());
        }

        private void OnCharacterDeath(CharacterBase character, DamageContext context)
        {
            currentCharacter = (NonPlayerCharacter)character;
            currentRecord = (NPCRecord)currentCharacter.Record;
            this.onDeath.Call(new Flow());
        }

        protected override void RegisterPorts()
        {
            this.onSpawn = base.AddFlowOutput("On Spawn", "");
            this.onDespawn = base.AddFlowOutput("On Despawn", "");
            this.onDeath = base.AddFlowOutput("On Death", "");
            // These outputs keep the character and record from the most recent event until the
            // next event replaces them.
            base.AddValueOutput<NonPlayerCharacter>("Character", () => this.currentCharacter, "");
            base.AddValueOutput<NPCRecord>("Record", () => this.currentRecord, "");
        }
    }
}
