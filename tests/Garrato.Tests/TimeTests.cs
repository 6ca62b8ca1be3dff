using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class TimeTests
    {
        [Fact]
        public void WorldTimeAdvancesInStepsAndFiresScheduledEvents()
        {
            PlayerLoop.Reset();
            TimeManager time = new GameObject("time").AddComponent<TimeManager>();
            time.SetDate(new WorldDate(3.5));
            bool fired = false;
            time.ScheduleTimeEvent(0.5005f, () => fired = true);

            // One step a second, each 1/2880 of a day at 48 minutes a day.
            PlayerLoop.Run(1.1f);
            Assert.False(fired);
            PlayerLoop.Run(1f);
            Assert.True(fired);
            Assert.Equal(3.5 + 2.0 / 2880, time.GetWorldDateFloat(), 6);
            Assert.Equal(3, (int)time.GetWorldDateFloat());
        }
    

        [Fact]
        public void SettingTheTimeMovesForwardToItsNextOccurrence()
        {
            PlayerLoop.Reset();
            TimeManager time = new GameObject("time").AddComponent<TimeManager>();
            time.SetDate(new WorldDate(3.5));
            time.SetTime(0.75f);
            Assert.Equal(3.75, time.GetWorldDateFloat(), 5);
            // Sleeping past midnight wakes on the next day.
            time.SetTime(0.25f);
            Assert.Equal(4.25, time.GetWorldDateFloat(), 5);
        }

        [Fact]
        public void DatesShowOnATwelveHourClockUnlessMilitaryTime()
        {
            GarratoSettings.currentGameSettings = new GameSettings();
            WorldDate date = new WorldDate(1200, 3, 2, new WorldTime(13, 5, 0));
            Assert.Equal("02/03/1200 01:05 PM", TimeManager.FormatDate(date));
            Assert.Equal("02/03/1200 12:30 PM", TimeManager.FormatDate(new WorldDate(1200, 3, 2, new WorldTime(12, 30, 0))));
            // A date turned into days and back keeps its minute.
            date = new WorldDate(date.TotalDays);
            GarratoSettings.currentGameSettings.militaryTime = true;
            Assert.Equal("02/03/1200 13:05", TimeManager.FormatDate(date));
        }
    }
}
