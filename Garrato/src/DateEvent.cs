/*
 * Holds a world date, an optional repeat interval and a callback. UpdateEvent fires the callback
 * when the date falls in the window after lastDate up to and including currentDate. A repeating
 * event then moves its date past currentDate, and a one-shot event reports that it fired.
 */
using System;
using UnityEngine;

namespace Garrato
{
    public class DateEvent
    {
        public WorldDate date;
        public Action onTrigger;
        public WorldDate repeatEvery;

        public DateEvent(WorldDate date, WorldDate repeatEvery, Action onTrigger)
        {
            this.date = date;
            this.repeatEvery = repeatEvery;
            this.onTrigger = onTrigger;
        }

        public DateEvent(WorldDate date, Action onTrigger)
        {
            this.date = date;
            this.onTrigger = onTrigger;
        }

        public bool UpdateEvent(WorldDate lastDate, WorldDate currentDate) {
            if(date > lastDate && date <= currentDate) {
                onTrigger();
                // Only a one-shot event that fired returns true. For example, date 5 with interval
                // 2 and currentDate 9 fires once, and the date ends at 11, however many intervals
                // were skipped.
                if(repeatEvery != null) {
                    while(date <= currentDate) {
                        WorldDate previous = date;
                        date += repeatEvery;
                        // Stops when adding the interval did not move the date forward, such as
                        // with a zero interval, which would otherwise loop forever.
                        if(!(date > previous)) break;
                    }
                } else {
                    return true;
                }
            }
            return false;
        }
    }
}
