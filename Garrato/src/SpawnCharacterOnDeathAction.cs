/*
 * Waits for the character's death event, then spawns another character at a configured bone, or at
 * the character's own position. It can copy this character's relationships onto the new one and
 * play a visual effect. StartAction subscribes the handler, and the dead flag makes the next
 * Update return true so the controller stops the action.
 */
using System;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Spawn Character On Death Action")]
	public class SpawnCharacterOnDeathAction : CharacterAction
	{
		[SerializeField]
		private CharacterData spawnCharacter;
		[SerializeField]
		private bool copyRelationships = true;
		[SerializeField]
		private LevelValue characterLevel;
		[SerializeField]
		private string spawnCharacterBone;
		[SerializeField]
		private bool applyRotation = true;

		[SerializeField]
		private VisualEffect spawnVisual;
		[SerializeField]
		private string spawnVisualBone;

		private bool dead;

		public override void Initialize(CharacterBase character)
		{
			base.Initialize(character);
		}

		public override void StartAction()
		{
			base.StartAction();
			character.OnDeathEvent += OnDeath;
		}

		private void OnDeath(DamageContext context)
		{
			dead = true;
			if(spawnCharacter != null)
			{
				Transform bone = character.avatar.FindBone(spawnCharacterBone);
				Vector3 position = bone ? bone.transform.position : character.transform.position;

				Quaternion rotation = character.transform.rotation;
				if(bone != null && applyRotation)
				{
					// Keeps the bone's pitch and roll but zeroes yaw, so bone angles (10, 90, 5)
					// give a spawn rotation of (10, 0, 5).
					Vector3 rot = bone.transform.rotation.eulerAngles;
					rotation = Quaternion.Euler(new Vector3(rot.x, 0, rot.z));
				}
				NonPlayerCharacter npc = NPCSpawningUtility.SpawnNPC(spawnCharacter, new CharacterInstanceData(), position, rotation, characterLevel, NPCSpawningUtility.SpawnPositionType.none, false);
				if(copyRelationships)
				{
					npc.Relationships.CopyFrom(character.Relationships);
				}
			}
			if(spawnVisual != null)
			{
				// Falls back to the character's position when the visual bone isn't found.
				spawnVisual.PlayEffect(character.avatar.FindBone(spawnVisualBone)?.transform.position ?? character.transform.position, null);
			}
		}

		public override bool Update()
		{
			return dead;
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
