/*
 * Quest event identified by an ID. Trigger invokes any handlers on onTrigger and does nothing if
 * there are none, and Initiate removes every subscriber.
 */
using System;

namespace Garrato.Questing
{
    [Serializable]
    public class QuestEvent
    {
        public int eventID;
        public string eventName;
        public Action onTrigger;

        public QuestEvent(int eventID)
        {
            this.eventID = eventID;
        }

        public void Initiate()
        {
            onTrigger = null;
        }

        public void Trigger()
        {
            onTrigger?.Invoke();
        }
    }
}
