/*
 * Waits until the owning NPC's AI is attacking a current target, optionally within distance, then
 * plays a clip and start sounds. It spawns a prefab after a delay or when the clip completes,
 * whichever the settings choose. Once the clip completes, it kills the character and destroys its
 * GameObject. Update returns false until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenuAttribute(menuName = "Garrato/Character/Actions/Spawn on Enter Attack Action")]
	public class SpawnOnEnterAttackAction : CharacterAction
	{
		[SerializeField]
		private Avatar.AnimationClipSelection clip;
		[SerializeField]
		private GameObject prefab;
		[SerializeField]
		private List<RaltadexAudioClip> soundsOnStart;
		[SerializeField]
		private bool spawnPrefabOnComplete;
		[SerializeField]
		private bool distanceRequirement;
		[SerializeField]
		private float distance;
		[SerializeField]
		private float prefabDelay;

		private bool startedDeath;
		private bool completed;
		private float startTime;
		private bool spawnedPrefab;
		private bool startedAnimation;
		private NonPlayerCharacter npc;


		public override void Initialize(CharacterBase character)
		{
			// The hard cast throws for characters that aren't NonPlayerCharacter, so only NPCs can
			// run this action.
			npc = (NonPlayerCharacter)character;
			base.Initialize(character);
		}

		public override void StartAction()
		{
			base.StartAction();
		}

		private void StartAnimation()
		{
			startTime = Time.time;
			character.animator.PlayOverridingAnimation(clip, 0.1f, false, null, () =>
			{
				completed = true;
			});
			startedAnimation = true;
			SoundManager.PlayAudioAtPoint(soundsOnStart, character.transform.position, MixerGroup.sfx);
		}

		public override bool Update()
		{
			if(!startedAnimation)
			{
				if(npc.aiController.isAttacking)
				{
					if(npc.aiController.Targetter.CurrentTarget != null)
					{
						if(distanceRequirement)
						{
							// Out of range returns early and retries on the next frame instead of
							// ending the action.
							if(Vector3.Distance(npc.aiController.Targetter.CurrentTarget.transform.position, npc.transform.position) > distance)
							{
								return false;
							}
						}
						StartAnimation();
						startedAnimation = true;
					}
				}
				return false;
			}

			if(!spawnedPrefab)
			{
				// When spawnPrefabOnComplete is off, a start at 3s with delay 0.2 spawns after
				// 3.2s; when it is on, spawning waits for the clip callback.
				if(!spawnPrefabOnComplete && Time.time > startTime + prefabDelay || (completed && spawnPrefabOnComplete))
				{
					GameObject.Instantiate(prefab).transform.position = character.transform.position;
					spawnedPrefab = true;
				}
			}
			if(completed)
			{
				character.Stats.Kill(new DamageContext(), true);
				Destroy(character.gameObject);
			}
			return completed;
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		public override void ForceStopAction()
		{
			base.ForceStopAction();
		}
	}
}
