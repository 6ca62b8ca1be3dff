/*
 * Plays region music through two Audio.MusicPlayer objects, one for exploration and one for
 * combat, and crossfades between them. Awake publishes the component as the static Instance,
 * builds both players and starts the main one. Outside the stage-mode menu case it also gives the
 * main player its silence settings and subscribes to region changes. Update counts the enemies
 * aware of the player and swaps players only when that count crosses zero, with playingBattle
 * recording which one is current. OnRegionChange replaces the old region's songs with the new
 * region's in each player.
 */
using Garrato.Audio;
using UnityEngine;
using Garrato.Reflection;
using System.Collections.Generic;

namespace Garrato
{
    [ScanClassForReload]
	public class MusicManager : MonoBehaviour
	{
		[Header("Fading")]
        public float battleFadeInSpeed = 0.1f;
		public float battleFadeOutSpeed = 2f;
		public float mainFadeOutSpeed = 0.1f;
		public float mainCrossfadeSpeed = 2f;

        [Header("Main Music Silence")]
        [Range(0, 1)]
		public float silenceChance = 0.2f;

		public float silenceLengthMin = 20;
		public float silenceLengthMax = 120;

		[Header("Main Menu Override")]
		public bool disableMusicInMainMenu = true;

        [ClearOnReload]
        private static MusicManager instance;
        public static MusicManager Instance => instance;

        private RaltadexAudioInstance currentMusicInstance;
		private bool playingBattle;

		private Audio.MusicPlayer mainMusicPlayer;
		private Audio.MusicPlayer battleMusicPlayer;

		/// <summary>
		/// Song lists of the region that was current at the last handled region change. They stay
		/// null until the first one, and OnRegionChange passes them as the songs to remove.
		/// </summary>
		private List<RaltadexAudioClip> regionMainClips;
		private List<RaltadexAudioClip> regionBattleClips;

		/// <summary>
		/// Chooses by playingBattle alone, so during a crossfade this already names the player
		/// being faded in.
		/// </summary>
		public Audio.MusicPlayer CurrentMusicPlayer
		{
			get
			{
				if (playingBattle)
				{
					return battleMusicPlayer;
				}

				return mainMusicPlayer;
			}
		}

		public RaltadexAudioClip CurrentMusicClip
		{
			get
			{
				if (CurrentMusicPlayer == null)
				{
					return null;
				}

				return CurrentMusicPlayer.CurrentAudioClip;
			}
		}

		public void RemoveAndAddSongs(MusicManager.MusicPlayer player, List<RaltadexAudioClip> addSongs, List<RaltadexAudioClip> removeSongs, bool forceSongChange)
		{
			// In the stage-mode menu with music disabled, requests are dropped, just as Awake
			// skips the silence settings and the region subscription in that case.
			if (GarratoMaster.Instance.stageMode && disableMusicInMainMenu)
			{
				return;
			}

			if (player == MusicManager.MusicPlayer.main)
			{
				mainMusicPlayer.RemoveAndAddSongs(addSongs, removeSongs, forceSongChange);
			}
			else if (player == MusicManager.MusicPlayer.battle)
			{
				battleMusicPlayer.RemoveAndAddSongs(addSongs, removeSongs, forceSongChange);
			}
		}

		public void AddSongs(MusicManager.MusicPlayer player, List<RaltadexAudioClip> addSongs)
		{
			if (GarratoMaster.Instance.stageMode && disableMusicInMainMenu)
			{
				return;
			}

			if (player == MusicManager.MusicPlayer.main)
			{
				mainMusicPlayer.AddSongs(addSongs);
			}
			else if (player == MusicManager.MusicPlayer.battle)
			{
				battleMusicPlayer.AddSongs(addSongs);
			}
		}

		private void Awake()
		{
			instance = this;

			if (GarratoMaster.Instance.stageMode && disableMusicInMainMenu)
			{
				mainMusicPlayer = new Audio.MusicPlayer();
				battleMusicPlayer = new Audio.MusicPlayer();
			}
			else
			{
                mainMusicPlayer = new Audio.MusicPlayer(silenceChance, silenceLengthMin, silenceLengthMax);
				battleMusicPlayer = new Audio.MusicPlayer();

				GarratoGame.OnRegionChange += OnRegionChange;
			}

			mainMusicPlayer.Play();
		}

		/// <summary>
		/// Unity calls OnApplicationQuit before destroying objects on quit, so this flag lets
		/// OnDestroy skip stopping music and unsubscribing during shutdown.
		/// </summary>
		private bool applicationQuitting;

        private void OnApplicationQuit()
        {
			applicationQuitting = true;
        }
        private void OnDestroy()
		{
			if (applicationQuitting)
			{
				return;
			}

			if (CurrentMusicPlayer != null)
			{
				CurrentMusicPlayer.Stop();
			}

			GarratoGame.OnRegionChange -= OnRegionChange;
		}

		private void Update()
		{
			if (PlayerCharacter.instance == null)
			{
				return;
			}
			if (GarratoMaster.Instance.stageMode && disableMusicInMainMenu)
			{
				return;
			}

			// Fades fire only on the frame where the count crosses zero, because playingBattle
			// already records the state; without the flag both fades would restart every frame.
			// Example: counts 0, 2, 3, 0 over four frames start battle music once on the second
			// frame and return to main music once on the fourth.
			int numAwareEnemies = PlayerCharacter.instance.EnemyTracker.awareEnemies.Count;

			if (numAwareEnemies == 0 && playingBattle == true)
			{
				playingBattle = false;

				battleMusicPlayer.FadeOut(battleFadeOutSpeed);
				mainMusicPlayer.FadeIn(mainCrossfadeSpeed);
			}

			if (numAwareEnemies > 0 && playingBattle == false)
			{
				playingBattle = true;

				battleMusicPlayer.FadeIn(battleFadeInSpeed);
				mainMusicPlayer.FadeOut(mainFadeOutSpeed);
            }
		}

		public void FadeOutMusic(float speed)
		{
			CurrentMusicPlayer.FadeOut(speed);
		}

		private void OnRegionChange(bool changedMap)
        {
			// The handler stays subscribed while the component is disabled, so events in that time
			// are ignored and the stored region lists are not updated.
			if (!isActiveAndEnabled)
			{
				return;
			}

            // Leaving every region fades out whichever player is current and keeps the last
            // region's lists, so those songs are removed when the next region is entered.
            if (WorldManager.instance.regionManager.currentRegion == null)
			{
				CurrentMusicPlayer.FadeOut(mainCrossfadeSpeed);
				return;
			}

			bool forceChange = changedMap;

			// The stored lists must still hold the previous region's songs here, so they are
			// replaced only after both players have been updated.
			battleMusicPlayer.RemoveAndAddSongs(
				WorldManager.instance.regionManager.currentRegion.battleSongs.Get(),
				regionBattleClips,
				forceChange);

			mainMusicPlayer.RemoveAndAddSongs(
				WorldManager.instance.regionManager.currentRegion.mainSongs.Get(),
				regionMainClips,
				forceChange);

			regionBattleClips = WorldManager.instance.regionManager.currentRegion.battleSongs.Get();
			regionMainClips = WorldManager.instance.regionManager.currentRegion.mainSongs.Get();
        }

        public enum MusicPlayer
		{
			main,
			battle
		}
	}
}
