using UnityEngine;
using Garrato.Nodes;
using System.Collections.Generic;
using NodeCanvas.Framework;
using System;
using Sirenix.Serialization;
using FlowCanvas;
using Sirenix.OdinInspector;
using Garrato.RecordSystem;

namespace Garrato.Questing
{
    /// <summary>
    /// Asset describing a quest: metadata, graph, objects, phases, events, variables and macros.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Quest/Quest Data")]
    public class QuestData : SerializedScriptableObject
    {
        public enum RequiredCharacterType
        {
            BeforeStarted,
            AfterStarted,
            Always,
        }

        [Serializable]
        public class RequiredCharacter
        {
            public RecordReference characterRecord;
            public RequiredCharacterType type;
        }


        public string questID;
        public string questName;
        public string questSubname;

        /// <summary>
        /// Setting this to true will disable this quest from starting.
        /// </summary>
        public bool disabled = false;
        /// <summary>
        /// Disable the basic UI alerts that would show on certain state changes (e.g. phase switching)
        /// </summary>
        public bool hideUIAlerts = false;
        /// <summary>
        /// If true, this quest will automatically start when it hits a start packet node.
        /// </summary>
        public bool autoStartQuest = false;
        /// <summary>
        /// If true, this quest will not be dsplayed in the main Quest UI.
        /// </summary>
        public bool hideInQuestUI = false;
        /// <summary>
        /// Disable this quest from being started in Dev Tools The Stage
        /// </summary>
        public bool disableInStageMode = true;

        /// <summary>
        /// Dump text containing the journal entry that should be generated when this quest succeeds.
        /// </summary>
        public string simpleOnSucceedJournalEntry;
        /// <summary>
        /// Dump text containing the journal entry that should be generated when this quest fails.
        /// </summary>
        public string simpleOnFailureJournalEntry;
        /// <summary>
        /// Amount of money rewarded when this quest is successfully completed
        /// </summary>
        public int rewardMoney;
        /// <summary>
        /// Amount of experience rewarded when this quest is successfully completed.
        /// </summary>
        public int rewardExperience;

        /// <summary>
        /// Unity's own serializer skips these members and Odin serializes them, since they hold
        /// types Unity cannot.
        /// </summary>
        [NonSerialized]
        [OdinSerialize]
        [GraphContainerReadOnly(graphReadOnly = true)]
        public QuestGraphContainer flowGraph = new QuestGraphContainer();

        public List<RequiredCharacter> requiredCharacters;

        /// <summary>
        /// Objects in this quest that can be referenced by entities within its graph.
        /// </summary>
        [OdinSerialize]
        [NonSerialized]
        public List<QuestObject> objects = new List<QuestObject>();

        /// <summary>
        /// States this quest can be in at a time.
        /// </summary>
        public List<QuestPhase> phases = new List<QuestPhase>();

        /// <summary>
        /// Events that the quest system can trigger.
        /// </summary>
        public List<QuestEvent> events = new List<QuestEvent>();

        /// <summary>
        /// Variables that are stored within the quest.
        /// </summary>
        [OdinSerialize]
        [NonSerialized]
        public List<QuestVariable> variables = new List<QuestVariable>();

        /// <summary>
        /// Macros that can be used within the quest.
        /// </summary>
        public List<QuestMacro> macros = new List<QuestMacro>();

        [Serializable]
        public class QuestMacro
        {
            public int macroID;
            public string name;

            public FlowCanvas.Macros.Macro macro;
        }

        public string comments;

        public QuestInstance GetInstance()
        {
            return WorldSingleton<QuestManager>.Instance.GetQuestInstance(this);
        }

        /// <summary>
        /// Returns the first phase with this ID or -1, so duplicate IDs hide later phases.
        /// </summary>
        public int GetPhaseIndex(int id)
        {
            for (int i = 0; i < phases.Count; i++)
            {
                if (phases[i].phaseID == id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null when no phase has this ID.
        /// </summary>
        public QuestPhase GetPhase(int id)
        {
            int index = GetPhaseIndex(id);

            return index == -1 ? null : phases[index];
        }

        public int GetQuestObjectIndex(int id)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].objectID == id)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// First match wins; null when the ID is absent.
        /// </summary>
        public QuestObject GetQuestObject(int id)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].objectID == id)
                {
                    return objects[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Exact type match only, so subclasses of the given type are not included.
        /// </summary>
        public List<QuestObject> GetQuestObjects(Type type)
        {
            List<QuestObject> return_objs = new List<QuestObject>();

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].GetType() == type)
                {
                    return_objs.Add(objects[i]);
                }
            }

            return return_objs;
        }

        /// <summary>
        /// Exact type match like the non-generic overload; instances of a subclass of T are left
        /// out.
        /// </summary>
        public List<T> GetQuestObjects<T>() where T : QuestObject
        {
            List<T> return_objs = new List<T>();

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].GetType() == typeof(T))
                {
                    return_objs.Add(objects[i] as T);
                }
            }

            return return_objs;
        }

        public List<string> GetQuestObjectNames(Type type)
        {
            List<string> return_names = new List<string>();

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].GetType() == type)
                {
                    return_names.Add(objects[i].objectName);
                }
            }

            return return_names;
        }

        public List<string> GetQuestObjectNames()
        {
            List<string> return_names = new List<string>();

            for (int i = 0; i < objects.Count; i++)
            {
                return_names.Add(objects[i].objectName);
            }

            return return_names;
        }

        public QuestVariable GetQuestVariableByID(int id)
        {
            for (int i = 0; i < variables.Count; i++)
            {
                if (variables[i].internalID == id)
                {
                    return variables[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A null type returns every variable.
        /// </summary>
        public List<QuestVariable> GetQuestVariables(Type type)
        {
            List<QuestVariable> vars = new List<QuestVariable>();

            for (int i = 0; i < variables.Count; i++)
            {
                if (type == null || variables[i].type == type)
                {
                    vars.Add(variables[i]);
                }
            }

            return vars;
        }

        /// <summary>
        /// A null type returns every variable name, in list order.
        /// </summary>
        public List<string> GetQuestVariableNames(Type type)
        {
            List<string> return_ids = new List<string>();

            for (int i = 0; i < variables.Count; i++)
            {
                if(type == null || variables[i].type == type)
                {
                    return_ids.Add(variables[i].friendlyID);
                }
            }

            return return_ids;
        }

        public List<string> GetQuestVariableNames()
        {
            List<string> return_ids = new List<string>();

            for (int i = 0; i < variables.Count; i++)
            {
                return_ids.Add(variables[i].friendlyID);
            }

            return return_ids;
        }

        /// <summary>
        /// A repeated phase name gets its ID appended so entries stay distinct, e.g. "Start" then
        /// "Start [ID:3]"; the first occurrence stays plain.
        /// </summary>
        public List<string> GetPhaseNames()
        {
            List<string> return_names = new List<string>();

            for (int i = 0; i < phases.Count; i++)
            {
                if (return_names.Contains(phases[i].phaseName))
                {
                    return_names.Add(phases[i].phaseName + " [ID:" + phases[i].phaseID + "]");
                }
                else
                {
                    return_names.Add(phases[i].phaseName);
                }
            }

            return return_names;
        }

        public QuestEvent GetQuestEventByID(int id)
        {
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].eventID == id)
                {
                    return events[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching events.
        /// </summary>
        public List<QuestEvent> GetQuestEvents()
        {
            List<QuestEvent> return_events = new List<QuestEvent>();

            for (int i = 0; i < events.Count; i++)
            {
                return_events.Add(events[i]);
            }

            return return_events;
        }

        public List<string> GetQuestEventNames()
        {
            List<string> return_names = new List<string>();

            for (int i = 0; i < events.Count; i++)
            {
                return_names.Add(events[i].eventName);
            }

            return return_names;
        }

        /// <summary>
        /// Returns the first problem found, name before ID, or null when both are set.
        /// </summary>
        public string ValidateMainInfo()
        {
            if (string.IsNullOrEmpty(questName))
            {
                return "Quest Name must be defined";
            }

            if (string.IsNullOrEmpty(questID))
            {
                return "QuestID must be defined";
            }

            return null;
        }
    }
}
