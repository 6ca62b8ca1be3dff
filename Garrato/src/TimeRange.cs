/*
 * Serializable time-of-day window given by a start plus either an end time or a length, with
 * timeEndMode choosing how timeLength is read. Success tests the time manager's current time
 * against the window, and ToString shows the bounds and the result.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class TimeRange
    {
        /// <summary>
        /// When true, timeLength holds the end time rather than a duration.
        /// </summary>
        public bool timeEndMode = true;
        public WorldTime timeStart = new WorldTime();
        public WorldTime timeLength = new WorldTime();
        public WorldTime TimeEnd
        {
            get
            {
                if (!timeEndMode) {
                    return timeStart + timeLength;
                }
                return timeLength;
            }
        }

        public override string ToString()
        {
            if(timeEndMode) {
                return timeStart.ToString() + " - " + timeLength.ToString() + " ->" + Success().ToString();
            } else {
                return timeStart.ToString() + " + " + timeLength.ToString() + " ->" + Success().ToString();
            }
        }

        public bool Success()
        {
            // Always false outside play mode, where the instance getter returns null.
            if (!Application.isPlaying) {
                return false;
            }
            if(timeEndMode)
            {
                return TimeManager.Instance.currentDate.time.Between(timeStart, timeLength);
            }
            else
            {
                return TimeManager.Instance.currentDate.time.BetweenLength(timeStart, timeLength);
            }
        }
    }
}
