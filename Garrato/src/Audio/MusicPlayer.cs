using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato.Audio
{
    /// <summary>
    /// Plays a shuffled playlist of songs on the music mixer group, one after another. The player
    /// as a whole can fade in and out (the song is paused while silent and resumes on fade in).
    /// After each song there is a chance of a silence of random length before the next one.
    /// </summary>
    public class MusicPlayer
    {
        private readonly List<RaltadexAudioClip> songs = new List<RaltadexAudioClip>();

        private readonly float silenceChance;
        private readonly float silenceLengthMin;
        private readonly float silenceLengthMax;

        private PooledAudioSource currentSource;
        private RaltadexAudioClip lastSong;

        private bool playing;
        private float silenceRemaining;

        private float level = 1f;
        private float levelTarget = 1f;
        private float levelSpeed;

        /// <summary>
        /// Raised when a song has played to its end (not when it is stopped or skipped).
        /// </summary>
        public event Action OnSongComplete;

        /// <summary>
        /// A player with no silences between songs.
        /// </summary>
        public MusicPlayer() : this(0f, 0f, 0f)
        {
        }

        public MusicPlayer(float silenceChance, float silenceLengthMin, float silenceLengthMax)
        {
            this.silenceChance = silenceChance;
            this.silenceLengthMin = silenceLengthMin;
            this.silenceLengthMax = silenceLengthMax;
        }

        /// <summary>
        /// The song playing now, or null during a silence or when stopped.
        /// </summary>
        public RaltadexAudioClip CurrentAudioClip =>
            currentSource != null && !currentSource.complete ? currentSource.clip : null;

        public bool IsPlaying => playing;

        public IReadOnlyList<RaltadexAudioClip> Songs => songs;

        /// <summary>
        /// Starts playing the playlist at full volume. If the list is empty the player waits until
        /// songs are added.
        /// </summary>
        public void Play()
        {
            playing = true;
            level = levelTarget = 1f;
            Register();
            if (CurrentAudioClip == null && silenceRemaining <= 0f)
            {
                PlayNextSong();
            }
            ApplyLevel();
        }

        /// <summary>
        /// Stops the song at once; nothing plays until Play, PlaySong or FadeIn.
        /// </summary>
        public void Stop()
        {
            playing = false;
            silenceRemaining = 0f;
            StopCurrent();
        }

        /// <summary>
        /// Fades the player up to full volume at speed (full volume per second), resuming the paused
        /// song or starting a new one.
        /// </summary>
        public void FadeIn(float speed)
        {
            if (!playing || CurrentAudioClip == null)
            {
                level = 0f;
            }
            playing = true;
            levelTarget = 1f;
            levelSpeed = speed;
            if (speed <= 0f) level = 1f;
            Register();

            if (currentSource != null && !currentSource.complete)
            {
                currentSource.UnPause();
            }
            else if (silenceRemaining <= 0f)
            {
                PlayNextSong();
            }
            ApplyLevel();
        }

        /// <summary>
        /// Fades the player to silence at speed (full volume per second); the song is then paused.
        /// </summary>
        public void FadeOut(float speed)
        {
            levelTarget = 0f;
            levelSpeed = speed;
            if (speed <= 0f) level = 0f;
            Register();
            ApplyLevel();
            if (level <= 0f) PauseCurrent();
        }

        /// <summary>
        /// Adds the songs that are not in the playlist yet. A playing player with nothing to play
        /// starts one of them.
        /// </summary>
        public void AddSongs(List<RaltadexAudioClip> addSongs)
        {
            if (addSongs != null)
            {
                foreach (RaltadexAudioClip song in addSongs)
                {
                    if (song != null && !songs.Contains(song)) songs.Add(song);
                }
            }

            if (playing && level > 0f && currentSource == null && silenceRemaining <= 0f)
            {
                PlayNextSong();
            }
        }

        /// <summary>
        /// Removes the songs from the playlist. The current song plays on to its end.
        /// </summary>
        public void RemoveSongs(List<RaltadexAudioClip> removeSongs)
        {
            if (removeSongs == null) return;
            foreach (RaltadexAudioClip song in removeSongs)
            {
                songs.Remove(song);
            }
        }

        /// <summary>
        /// Swaps songs in the playlist. With forceSongChange, or when the current song was removed,
        /// a song from the new list starts at once.
        /// </summary>
        public void RemoveAndAddSongs(List<RaltadexAudioClip> addSongs, List<RaltadexAudioClip> removeSongs, bool forceSongChange)
        {
            RaltadexAudioClip current = CurrentAudioClip;
            RemoveSongs(removeSongs);
            AddSongs(addSongs);

            bool currentRemoved = current != null && !songs.Contains(current);
            if (playing && (forceSongChange || currentRemoved))
            {
                silenceRemaining = 0f;
                PlayNextSong();
            }
        }

        /// <summary>
        /// Plays the given song now, replacing the current one. It need not be in the playlist.
        /// </summary>
        public void PlaySong(RaltadexAudioClip song)
        {
            playing = true;
            Register();
            StopCurrent();
            silenceRemaining = 0f;
            StartSong(song);
        }

        /// <summary>
        /// Skips to another song from the playlist (the current one only if it is the only song).
        /// </summary>
        public void PlayNextSong()
        {
            StopCurrent();
            silenceRemaining = 0f;
            StartSong(PickNextSong());
        }

        private RaltadexAudioClip PickNextSong()
        {
            songs.RemoveAll(s => s == null);
            if (songs.Count == 0) return null;
            if (songs.Count == 1) return songs[0];

            int index = Random.Range(0, songs.Count - 1);
            // Skipping over the last song keeps it from playing twice in a row.
            int lastIndex = songs.IndexOf(lastSong);
            if (lastIndex >= 0 && index >= lastIndex) index++;
            return songs[index];
        }

        private void StartSong(RaltadexAudioClip song)
        {
            if (song == null) return;
            lastSong = song;
            currentSource = SoundManager.PlayAudio(song, MixerGroup.music, 1f, false);
            if (currentSource == null) return;
            PooledAudioSource started = currentSource;
            started.onComplete = () => OnSourceComplete(started);
            ApplyLevel();
            if (level <= 0f) PauseCurrent();
        }

        private void OnSourceComplete(PooledAudioSource source)
        {
            if (source != currentSource) return;
            currentSource = null;
            // A stopped song clears currentSource before it finishes, so only songs that ran out
            // get here.
            if (!playing) return;

            if (silenceChance > 0f && Random.value < silenceChance)
            {
                silenceRemaining = Mathf.Max(0.01f, Random.Range(silenceLengthMin, silenceLengthMax));
            }
            OnSongComplete?.Invoke();
        }

        private void Update(float deltaTime)
        {
            if (level != levelTarget)
            {
                level = Mathf.MoveTowards(level, levelTarget, levelSpeed * deltaTime);
                ApplyLevel();
                if (level <= 0f) PauseCurrent();
            }

            if (!playing || level <= 0f) return;

            if (silenceRemaining > 0f)
            {
                silenceRemaining -= deltaTime;
                if (silenceRemaining > 0f) return;
                silenceRemaining = 0f;
            }

            if (currentSource == null)
            {
                StartSong(PickNextSong());
            }
        }

        private void StopCurrent()
        {
            PooledAudioSource source = currentSource;
            currentSource = null;
            SoundManager.StopPooledClip(source);
        }

        private void PauseCurrent()
        {
            if (currentSource != null && !currentSource.complete) currentSource.Pause();
        }

        private void ApplyLevel()
        {
            if (currentSource != null && !currentSource.complete) currentSource.SetVolumeScale(level);
        }

        private void Register()
        {
            SoundManager manager = SoundManager.Instance;
            if (manager != null) manager.AddUpdater(Update);
        }
    }
}
