/*
 * Watches world time and raises start and stop callbacks when the current time enters or leaves
 * the window between startTime and endTime.
 */
using System;
using UnityEngine;

namespace Garrato.Questing
{
    [Serializable]
    public class TimePeriodQuestObject : QuestObject
    {
        private bool isInTimePeriod;

        [SerializeField] public WorldTime startTime;
        [SerializeField] public WorldTime endTime;

        public Action OnPeriodStart;

        public Action OnPeriodStop;

        public TimePeriodQuestObject(int id) : base(id)
        {

        }
        public override void Initialize(QuestInstance instance)
        {
            // Clears existing subscribers and samples the current state, so no callback fires for
            // the state found at initialization.
            OnPeriodStart = null;
            OnPeriodStop = null;

            isInTimePeriod = IsInTimePeriod();
        }
        public override void Update()
        {
            bool newIsInTimePeriod = IsInTimePeriod();
            // Callbacks fire only when the result changes between Update calls.
            if (isInTimePeriod != newIsInTimePeriod)
            {
                if (newIsInTimePeriod)
                {
                    OnPeriodStart?.Invoke();
                }
                else
                {
                    OnPeriodStop?.Invoke();
                }
                isInTimePeriod = newIsInTimePeriod;
            }
        }
        public bool IsInTimePeriod()
        {
            return ((WorldTime)TimeManager.Instance.GetTime()).Between(startTime, endTime);
        }
    }
}
