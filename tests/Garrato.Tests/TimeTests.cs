using System.Collections.Generic;
using Garrato.Player;
using Garrato.RecordSystem;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class TimeTests : GameTest
    {
        [Fact]
        public void WorldTimeAdvancesInStepsAndFiresScheduledEvents()
        {
            PlayerLoop.Reset();
            TimeManager time = new GameObject("time").AddComponent<TimeManager>();
            time.SetDate(new WorldDate(3.5));
            int fired = 0;
            bool scheduledByIt = false;
            // Its callback schedules an event that is already due and sorts before it.
            time.ScheduleTimeEvent(0.5005f, () =>
            {
                if (fired++ == 0) time.ScheduleTimeEvent(0.5001f, () => scheduledByIt = true);
            });

            // One step a second, each 1/2880 of a day at 48 minutes a day.
            PlayerLoop.Run(1.1f);
            Assert.Equal(0, fired);
            PlayerLoop.Run(1f);
            Assert.Equal(1, fired);
            Assert.True(scheduledByIt);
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
        public void SleepingInTheOwnBedWakesAfterItsRangeWellRestedForTheGameHoursGiven()
        {
            Play();
            PlayerCharacter player = PlayerCharacter.instance;
            TimeManager.Instance.SetTime(new WorldTime(22, 0, 0));
            StatusEffectData rested = ScriptableObject.CreateInstance<StatusEffectData>();
            rested.name = rested.statusEffectName = "well rested";
            rested.blacklistStatusEffects = new List<StatusEffectData>();
            rested.weakenStatusEffects = new List<StatusEffectData>();
            rested.effects = new List<Effect>();
            // The player's bed, 1 m in front of it: sleep from 21:00 to 06:00, well rested for 8 game hours.
            GameObject bed = new GameObject("Bed");
            bed.transform.position = player.transform.position + player.transform.forward;
            bed.AddComponent<BoxCollider>().size = new Vector3(2, 4, 1);
            PlayerSleepBed sleep = bed.AddComponent<PlayerSleepBed>();
            sleep.ownership = new OwnedObject { characterOwners = new List<RecordReference> { new RecordReference(player.Record.id) } };
            sleep.sleepRange = new TimeRange { timeStart = new WorldTime(21, 0, 0), timeLength = new WorldTime(6, 0, 0) };
            sleep.wellRestedStatuEffect = rested;
            sleep.wellRestedLevel = 1f;
            sleep.wellRestedHours = 8f;

            // The player looks at it a frame before pressing (the look-at and the input update in no set order).
            PlayerLoop.Step();
            Program.Run("press E");
            PlayerLoop.Run(6f);
            Assert.Equal(6, TimeManager.Instance.currentDate.time.hours);
            // A game hour is a 24th of a world day's 48 real minutes: 8 hours are 960 s.
            Assert.InRange(player.GetCurrentStatusEffect(rested).GetRemainingLifetime(), 955f, 960f);
            NoErrors();
        }

        [Fact]
        public void DatesShowOnATwelveHourClockUnlessMilitaryTime()
        {
            GarratoSettings.currentGameSettings = new GameSettings();
            WorldDate date = new WorldDate(1200, 3, 2, new WorldTime(13, 5, 0));
            Assert.Equal("02/03/1200 01:05 PM", TimeManager.FormatDate(date));
            Assert.Equal("02/03/1200 12:30 PM", TimeManager.FormatDate(new WorldDate(1200, 3, 2, new WorldTime(12, 30, 0))));
            Assert.Equal("02/03/1200 12:08 AM", TimeManager.FormatDate(new WorldDate(1200, 3, 2, new WorldTime(0, 8, 0))));
            // A date turned into days and back keeps its minute.
            date = new WorldDate(date.TotalDays);
            GarratoSettings.currentGameSettings.militaryTime = true;
            Assert.Equal("02/03/1200 13:05", TimeManager.FormatDate(date));
        }
    }
}
