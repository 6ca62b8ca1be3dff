/*
 * Base objective condition that stores its quest instance and objective on Initialize, subscribes
 * to nothing, never changes objective state and returns an empty title.
 */
using Garrato.Reflection;
using UnityEngine;
using Garrato.Nodes;

namespace Garrato.Questing
{
    /// <summary>
    /// The most basic of objective conditions.
    /// </summary>
    public class ObjectiveCondition
    {
        private QuestObjective questObjective;
        private QuestInstance questInstance;

        public virtual void Initialize(QuestInstance questInstance, QuestObjective questObjective)
        {
            this.questInstance = questInstance;
            this.questObjective = questObjective;
        }

        public virtual void Uninitialize() { }

        public virtual string GetTitle()
        {
            return "";
        }
    }
}
