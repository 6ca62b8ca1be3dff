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
    }
}
