/*
 * Exercises the static MessagingSystem without booting the game. Typed listeners are keyed by a
 * message type and receive the sent arguments, and legacy listeners are matched on the sent
 * object's type.
 */
using System;
using Xunit;

namespace Garrato.Tests
{
    /// <summary>
    /// Not a GameTest: there is no boot, data folder or log capture, only direct calls on
    /// MessagingSystem.
    /// </summary>
    public class MessagingTests
    {
        private class SaveStarted { }

        [Fact]
        public void TypedListenersGetTheMessageArgumentsUntilRemoved()
        {
            string received = null;
            Action<string, int> listener = (name, level) => received = name + level;
            MessagingSystem.AddListener<CharacterDeathMessage>(listener);
            // The listener receives the sent arguments in order, so name and level join to
            // "bandit3".
            MessagingSystem.SendMessage(typeof(CharacterDeathMessage), "bandit", 3);
            Assert.Equal("bandit3", received);

            received = null;
            // A CharacterKillMessage does not reach a listener registered for
            // CharacterDeathMessage.
            MessagingSystem.SendMessage(typeof(CharacterKillMessage), "bandit", 3);
            Assert.Null(received);

            MessagingSystem.RemoveListener<CharacterDeathMessage>(listener);
            MessagingSystem.SendMessage(typeof(CharacterDeathMessage), "bandit", 3);
            Assert.Null(received);
        }

        [Fact]
        public void LegacyListenersMatchTheExactTypeAndAreCleanedUp()
        {
            int calls = 0;
            MessagingSystem.AddLegacyListener<SaveStarted>(message => calls++);
            MessagingSystem.SendLegacyMessage(new SaveStarted());
            // A plain object does not match SaveStarted, so only one of the two sends is counted.
            MessagingSystem.SendLegacyMessage(new object());
            Assert.Equal(1, calls);

            // CleanupListeners removes the legacy listener, so the later send leaves the count at
            // 1.
            MessagingSystem.CleanupListeners();
            MessagingSystem.SendLegacyMessage(new SaveStarted());
            Assert.Equal(1, calls);
        }
    }
}
