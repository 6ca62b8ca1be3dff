/*
 * Scene component base that stores the quest instance passed to Initialize for subclasses to use.
 */
using UnityEngine;

namespace Garrato.Questing
{
    public class QuestPrefab : MonoBehaviour
    {
        protected QuestInstance questInstance;

        public virtual void Initialize(QuestInstance questInstance)
        {
            this.questInstance = questInstance;
        }
    }
}
