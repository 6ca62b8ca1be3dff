/*
 * Slows game time on some kills, playing a start sound and then a finish sound before normal speed
 * returns. On the player's death it slows time after a delay and can let the death animation run
 * at real speed. It can also reload the most recent save after a real-time wait. All waits use
 * real seconds, so the slowdown does not stretch them.
 */
using Garrato.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	public class PlayerKillSlowdown : MonoBehaviour
	{
		[Header("Self Kill Slowdown")]
		[SerializeField] private bool enableDeathLoad;
		[SerializeField] private float deathLoadDelay = 4f;
		[SerializeField] private float deathSlowdownDelay;
		[SerializeField] private float deathSlowdownEngineSpeed = 0.1f;
		[SerializeField] private bool deathAnimationIgnoreSlowdown;

		[Header("Enemy Kill Slowdown")]
		[SerializeField] private float killSlowdownChance;

		[SerializeField] private float killSlowdownTime;
		[SerializeField] private float killSlowdownAudioLength;
		[SerializeField] private float killSlowdownEngineSpeed;
		[SerializeField]
		private List<RaltadexAudioClip> killSlowdownStartSounds;
		[SerializeField]
		private List<RaltadexAudioClip> killSlowdownFinishSounds;

		/// <summary>
		/// Set when a kill slowdown starts, so that OnDestroy knows normal time may need restoring.
		/// </summary>
		private bool isKillSlowdowning;
		private PlayerCharacter player;

		private void Start()
		{
			player = GetComponent<PlayerCharacter>();
			player.OnDeathEvent += OnDeath;
			player.OnKillEvent += OnKill;
		}

		private void OnDestroy()
		{
			// Destroying the component stops its coroutines, so the reset at the end of
			// KillSlowdown would otherwise never run.
			if (isKillSlowdowning)
			{
				GarratoGame.instance.SetTimescale(1);
			}
		}

		private void OnKill(DamageContext context)
		{
			// With killSlowdownChance 0.25, roughly one kill in four triggers a slowdown, and only
			// while the game setting is enabled.
			if (UnityEngine.Random.value <= killSlowdownChance && GarratoSettings.currentGameSettings.enableKillSlowdown)
			{
				SoundManager.PlayAudio(killSlowdownStartSounds, MixerGroup.ui, 1, false, null);
				GarratoGame.instance.SetTimescale(killSlowdownEngineSpeed);
				isKillSlowdowning = true;			
				StartCoroutine(KillSlowdown());
			}
		}

		private void OnDeath(DamageContext context)
		{
			CoroutineManager.RunDelayingCoroutine(deathSlowdownDelay, () =>
			{
				SoundManager.PlayAudio(killSlowdownStartSounds, MixerGroup.ui, 1, false, null);

				GarratoGame.instance.SetTimescale(deathSlowdownEngineSpeed);
			}, true);

			if (deathAnimationIgnoreSlowdown)
			{
				// The animator then advances in real time, so the death animation plays at normal
				// speed during the slowdown.
				player.avatar.characterAnimator.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			}

			if (enableDeathLoad)
			{
				StartCoroutine(DeathLoad());
			}
		}

		private IEnumerator KillSlowdown()
		{
			// The total real duration is killSlowdownTime, and the finish sound starts
			// killSlowdownAudioLength before the end. For example, a time of 3 and an audio length
			// of 1 give a 2-second wait, then the sound, then 1 more second.
			yield return new WaitForSecondsRealtime(killSlowdownTime - killSlowdownAudioLength);

			SoundManager.PlayAudio(killSlowdownFinishSounds, MixerGroup.ui, 1, false, null);

			yield return new WaitForSecondsRealtime(killSlowdownAudioLength);

			GarratoGame.instance.SetTimescale(1);
		}

		private IEnumerator DeathLoad()
		{
			yield return new WaitForSecondsRealtime(deathLoadDelay);

			// Normal time is restored before the most recent save for this character is loaded.
			GarratoGame.instance.SetTimescale(1);
			MonoBehaviourSingleton<GlobalSaveManager>.Instance.LoadRecentFile(true, player.characterData.CharName);
		}
	}
}
