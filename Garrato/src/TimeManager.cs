/*
 * Singleton component that advances the world date and runs callbacks scheduled by date or by time
 * of day. Every updateDelay seconds, Update moves currentDate forward by a share of a world day,
 * faster at night, and then fires each due event. Both event lists are checked only from the
 * front, so they must stay in ascending order, and ScheduleTimeEvent re-sorts the time list.
 * SetDate and SetTime jump the clock and ask the skybox to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pinwheel.Griffin;
using Garrato.Sky;
using DomainReloadHelper;

namespace Garrato
{
    [ScanClassForReload]
    public class TimeManager : MonoBehaviour
    {
        #region Singleton
        [ClearOnReload]
        static TimeManager instance;

        public static TimeManager Instance
        {
            get
            {
                // In edit mode the getter returns null. In play mode it creates a "Time Manager"
                // object on first access.
                if (instance == null)
                {
                    if (!Application.isPlaying)
                    {
                        return null;
                    }
                    instance = new GameObject("Time Manager").AddComponent<TimeManager>();
                }
                return instance;
            }

            set
            {
                if (instance != null)
                {
                    // When an instance already exists, the new component is destroyed, but its
                    // GameObject stays.
                    Destroy(value);
                }
                else
                {
                    instance = value;
                }
            }
        }
        #endregion Singleton

        public int additionalYears = 1200;
        /// <summary>
        /// Real minutes per world day. A value of 0 stops time, because TimePerSecond then returns
        /// 0.
        /// </summary>
        public int minutesToOneWorldDay = 48;

        /// <summary>
        /// Scales the rate of world time. For example, 2 doubles it.
        /// </summary>
        public float timeMultiplier = 1;

        public WorldDate currentDate;
        /// <summary>
        /// Real seconds between clock steps. Each step adds that many seconds' worth of world time
        /// at once.
        /// </summary>
        public float updateDelay = 1;
        private float lastTimeUpdate = 0;

        /// <summary>
        /// Events keyed by the date as a double, where the whole part is days and the fraction is
        /// time of day, as SetTime's Floor and Ceil show.
        /// </summary>
        private List<(double, Action)> scheduledDateEvents = new List<(double, Action)>();
        private List<(float, Action)> scheduledTimeEvents = new List<(float, Action)>();

        /// <summary>
        /// Night is a time of day above nightTimeStart or below nightTimeEnd, so it wraps over
        /// midnight. During night, time runs nightTimeSpeed times faster.
        /// </summary>
        [Header("Nighttime")]
        public double nightTimeStart = 0.8;
        public double nightTimeEnd = 0.2;
        public double nightTimeSpeed = 1.5;

        /// <summary>
        /// Produces day/month/year hours:minutes with at least two digits per field, followed by AM
        /// or PM in 12-hour mode.
        /// </summary>
        public static string FormatDate(WorldDate worldDate)
        {
            string format = "{2}/{3}/{4} {0}:{1}{5}";
            string minutes = worldDate.time.minutes.ToString("D2");
            string hours = worldDate.time.hours.ToString("D2");
            string day = worldDate.day.ToString("D2");
            string month = worldDate.month.ToString("D2");
            string year = worldDate.year.ToString("D2");
            string postfix = "";

            if (!GarratoSettings.currentGameSettings.militaryTime)
            {
                // Hours are shown on a 12-hour clock, midnight and noon as 12.
                hours = ((worldDate.time.hours + 11) % 12 + 1).ToString("D2");
                // Hours 12 to 23 are PM. For example, 13 shows as 01 PM and 0 shows as 12 AM.
                if (worldDate.time.hours >= 12)
                {
                    postfix = " PM";
                }
                else
                {
                    postfix = " AM";
                }
            }

            return string.Format(format, hours, minutes, day, month, year, postfix);
        }

        /// <summary>
        /// World days per real second: one day over minutesToOneWorldDay times 60 seconds. For
        /// example, 48 minutes gives 1/2880 of a day per second.
        /// </summary>
        public double TimePerSecond
        {
            get
            {
                if (minutesToOneWorldDay == 0)
                {
                    return 0;
                }
                return 1.0 / (((double)minutesToOneWorldDay) * (60.0));
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            // The clock moves in steps, not every frame. lastTimeUpdate takes the current time, so
            // a late frame still adds only one step's worth.
            if (lastTimeUpdate + updateDelay <= Time.time)
            {
                lastTimeUpdate = Time.time;
                UpdateTime();
                UpdateSchedule();
            }
        }


        void UpdateSchedule()
        {
            while (scheduledDateEvents.Count > 0)
            {
                // Date events fire strictly after their date, in list order. Each event is removed
                // after its callback has run.
                if (GetWorldDateFloat() > scheduledDateEvents[0].Item1)
                {
                    scheduledDateEvents[0].Item2();
                    scheduledDateEvents.RemoveAt(0);
                    continue;
                }
                break;
            }
            while (scheduledTimeEvents.Count > 0)
            {
                // Compares time of day only, so an event whose time has already passed today fires
                // on the next step rather than tomorrow.
                if (GetTime() > scheduledTimeEvents[0].Item1)
                {
                    // Taken off first: a callback that schedules an event re-sorts the list.
                    Action action = scheduledTimeEvents[0].Item2;
                    scheduledTimeEvents.RemoveAt(0);
                    action();
                    continue;
                }
                break;
            }
        }

        public void ScheduleTimeEvent(float time, Action action)
        {
            scheduledTimeEvents.Add((time, action));
            // OrderBy is stable, so events with equal times keep the order in which they were
            // added.
            scheduledTimeEvents = scheduledTimeEvents.OrderBy(a => a.Item1).ToList();
        }

        public void UnscheduleTimeEvent(float time, Action action)
        {
            (float, Action) match = scheduledTimeEvents.FirstOrDefault(a => a.Item2 == action && a.Item1 == time);
            // With no match, FirstOrDefault gives (0, null). For time 0 the check still passes,
            // but Remove then finds nothing, so nothing changes.
            if (match.Item1 == time)
            {
                scheduledTimeEvents.Remove(match);
            }
        }

        public float GetTime()
        {
            return (float)currentDate.time;
        }

        public WorldDate GetWorldDate()
        {
            return currentDate;
        }

        public double GetWorldDateFloat()
        {
            return (double)currentDate;
        }

        public WorldTime GetWorldTime()
        {
            return currentDate.time;
        }

        public void SetDate(WorldDate date)
        {
            currentDate = date;
            if (GarratoSkybox.instance != null)
            {
                GarratoSkybox.instance.ForceUpdate();
            }
        }

        /// <summary>
        /// Moves forward to the given time of day: a later or equal time stays on today's day
        /// number, and an earlier time uses the next whole day from Ceil.
        /// </summary>
        public void SetTime(float time)
        {
            if (time < GetTime())
            {
                // For example, at 3.75, asking for 0.25 gives Ceil 4 plus 0.25, which is 4.25, and
                // asking for 0.9 gives Floor 3 plus 0.9, which is 3.9.
                currentDate = (WorldDate)(Mathf.Ceil((float)currentDate) + time);
            }
            else
            {
                currentDate = (WorldDate)(Mathf.Floor((float)currentDate) + time);
            }
            if (GarratoSkybox.instance != null)
            {
                GarratoSkybox.instance.ForceUpdate();
            }
        }

        public void SetTime(WorldTime time)
        {
            SetTime((float)time);
        }

        void UpdateTime()
        {
            double nightMultiplier = 1;
            double time = (double)currentDate.time;
            // Night spans midnight, so it is tested as two ranges. With 0.8 and 0.2, times 0.9 and
            // 0.1 run faster while 0.5 runs at normal speed.
            if (time < nightTimeEnd || time > nightTimeStart)
            {
                nightMultiplier = nightTimeSpeed;
            }
            // For example, a 1 s delay, 48-minute days, a multiplier of 1 and a night speed of 1.5
            // add 1.5/2880 of a day per step.
            currentDate += (WorldDate)(updateDelay * TimePerSecond * timeMultiplier * nightMultiplier);
        }
    }
}
