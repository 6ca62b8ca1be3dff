using Garrato.Reflection;
using UnityEngine;
using Garrato.Nodes;
using System;
using Garrato.RecordSystem;

namespace Garrato.Questing
{
    /// <summary>
    /// Objective that succeeds once the target character dies.
    /// </summary>
    public class KillSingleObjectiveCondition
    {
        [QuestObjectFilter(typeof(CharacterQuestObject))]
        public QuestObjectGraphRef target = new QuestObjectGraphRef();

        /// <summary>
        /// If true the quest objective will be failed if the target is not killed by the player
        /// </summary>
        public bool failIfNotKilledByPlayer = false;

        private QuestObjective questObjective;
        private QuestInstance questInstance;

        /// <summary>
        /// Listens for every character death until Uninitialize; the pair must match one to one.
        /// </summary>
        public virtual void Initialize(QuestInstance questInstance, QuestObjective questObjective)
        {
            this.questInstance = questInstance;
            this.questObjective = questObjective;


            // Register for messages
            MessagingSystem.AddListener<CharacterDeathMessage>(new Action<CharacterBase, DamageContext>(OnCharacterDeath));
        }

        public virtual void Uninitialize()
        {
            // Remove listening for messages
            MessagingSystem.RemoveListener<CharacterDeathMessage>(new Action<CharacterBase, DamageContext>(OnCharacterDeath));
        }

        /// <summary>
        /// Falls back to a generic title when the target object or its character record cannot be
        /// resolved.
        /// </summary>
        public virtual string GetTitle()
        {
            CharacterQuestObject charObj = target.GetObject<CharacterQuestObject>(questInstance.questData);
            if(charObj == null || charObj.CharacterRecordReference.GetRecord<CharacterRecord>() == null)
            {
                return "Kill Target";
            }

            return $"Kill {charObj.CharacterRecordReference.GetRecord<CharacterRecord>().StoredCharacterData.CharName}";
        }

        private void OnCharacterDeath(CharacterBase character, DamageContext damageContext)
        {
            // Finished objectives ignore later deaths.
            QuestState curState = questInstance.GetObjectiveState(this.questObjective);

            if (curState == QuestState.failed || curState == QuestState.succeeded)
                return;

            // Only condition should be that the dead character is our target
            var recordRef = target.GetObject<CharacterQuestObject>(questInstance.questData)?.characterRecord?.record;

            // Matched by record ID, so any character sharing the target's record counts.
            if (recordRef != null && character.Record.id == recordRef.RecordID)
            {
                // A kill by anyone other than the player fails the objective when this flag is on,
                // and success is not reached.
                if (failIfNotKilledByPlayer && damageContext.attacker != PlayerCharacter.instance)
                {
                    // Manually fail this objective
                    questInstance.SetObjectiveState(questObjective, QuestState.failed, true);
                    return;
                }

                // We don't care about any earlier condition states at this point
                this.questInstance.SetObjectiveState(this.questObjective, QuestState.succeeded, true);
            }
        }
    }
}
