/*
 * Checks that a failed unlock of a locked lock plays its locked sound through SoundManager, and
 * that the source returns to the pool once the clip has finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class AudioTests
    {
        [Fact]
        public void ALockedLockPlaysItsSoundThroughAPooledSource()
        {
            // Tests share one global engine state, so each one starts from a reset loop.
            PlayerLoop.Reset();
            Assets.Add("default-settings", ScriptableObject.CreateInstance<DefaultGameSettingsAsset>());
            RaltadexAudioClip lockedSound = ScriptableObject.CreateInstance<RaltadexAudioClip>();
            // 44100 samples at 44100 Hz make a one-second clip, so the 1.5 s run below outlasts
            // it.
            lockedSound.clip = AudioClip.Create("locked", 44100, 1, 44100, false);
            LockSettings settings = new LockSettings { lockedSounds = new List<RaltadexAudioClip> { lockedSound } };
            Lock doorLock = new Lock { locked = true };
            doorLock.Initialize(settings, null, null, null);

            // The lock stays locked, and the single active source is the locked sound.
            Assert.False(doorLock.TryUnlock(null, "door"));
            Assert.Equal(1, SoundManager.Instance.GetActiveCount());

            PlayerLoop.Run(1.5f);
            Assert.Equal(0, SoundManager.Instance.GetActiveCount());
            Assert.Equal(1, SoundManager.Instance.GetPooledCount());
        }
    }
}
