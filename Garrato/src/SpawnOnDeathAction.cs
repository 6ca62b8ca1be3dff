/*
 * Intercepts the character's pending death to play an explosion clip, spawn a prefab and then
 * finish the kill. OnDeath unsubscribes itself, stores the damage context and starts the clip,
 * whose callback sets completed. Update then spawns the prefab; once completed, it calls Kill with
 * the stored context and returns true.
 */
using System;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Spawn On Death Action")]
	public class SpawnOnDeathAction : CharacterAction
	{
		[SerializeField]
		private Avatar.AnimationClipSelection explosionClip;
		[SerializeField]
		private GameObject explosionPrefab;
		[SerializeField]
		private bool spawnPrefabOnComplete;
		[SerializeField]
		private float prefabDelay;

		private bool startedDeath;
		private DamageContext deathContext;
		private bool completed;
		private float startTime;
		private bool spawnedPrefab;
		private bool deathTriggered;

		public override void Initialize(CharacterBase character)
		{
			base.Initialize(character);
		}

		public override void StartAction()
		{
			base.StartAction();
			character.Stats.OnDeathWaiting += OnDeath;
		}

		private void OnDeath(DamageContext context)
		{
			character.Stats.OnDeathWaiting -= OnDeath;
			deathContext = context;
			startTime = Time.time;
			deathTriggered = true;
			character.animator.PlayOverridingAnimation(explosionClip, 0.1f, false, null, () =>
			{
				completed = true;
			});
		}

		public override bool Update()
		{
			if(startedDeath)
			{
				return false;
			}
			if(!spawnedPrefab && deathTriggered)
			{
				// && binds tighter than ||. With spawnPrefabOnComplete off, a death at 10s with
				// delay 0.5 spawns on the first frame after 10.5s; with it on, spawning waits for
				// the clip callback.
				if(!spawnPrefabOnComplete && Time.time > startTime + prefabDelay || (completed && spawnPrefabOnComplete))
				{
					GameObject.Instantiate(explosionPrefab).transform.position = character.transform.position;
					spawnedPrefab = true;
				}
			}
			if(completed)
			{
				character.Stats.Kill(deathContext, true);
			}
			return completed;
		}

		public override void OnStop()
		{
			base.OnStop();
			// Removing a delegate that is no longer subscribed does nothing, so this is harmless
			// after OnDeath has run.
			character.Stats.OnDeathWaiting -= OnDeath;
		}

		public override void ForceStopAction()
		{
			base.ForceStopAction();
			character.Stats.OnDeathWaiting -= OnDeath;
		}
	}
}
