/*
 * Spawns a random prefab at the character's position each time it has moved more than distance
 * from the last checkpoint, subject to a chance roll. The spawn can optionally be marked as owned
 * by the character. StartAction sets the first checkpoint, and Update never ends the action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Spawn By Distance Action")]
	public class SpawnByDistanceAction : CharacterAction
	{
		[SerializeField]
		private float distance = 1f;
		[SerializeField, Range(0, 1)]
		private float chance = 1f;
		[SerializeField]
		private bool markedOwned = true;

		[SerializeField]
		private List<GameObject> randomPrefabs;

		private Vector3 lastPosition;

		public override void StartAction()
		{
			base.StartAction();
			lastPosition = character.transform.position;
		}

		public override bool Update()
		{
			if(Vector3.Distance(lastPosition, character.transform.position) > distance)
			{
				if(UnityEngine.Random.value < chance)
				{
					Spawn();
				}
				// The checkpoint resets whether or not the roll passed, so with distance 1 a
				// straight 3.5-unit walk gives about three rolls.
				lastPosition = character.transform.position;
			}
			return false;
		}

		private void Spawn()
		{
			// An empty list or a null slot means no spawn for that roll.
			if(randomPrefabs.Count == 0)
			{
				return;
			}
			int random = UnityEngine.Random.Range(0, randomPrefabs.Count);
			if(randomPrefabs[random] == null)
			{
				return;
			}
			var prefab = GameObject.Instantiate(randomPrefabs[random]);
			prefab.transform.position = character.transform.position;
			if(markedOwned)
			{
				OwnedObject.ApplyOwnerTo(character, prefab);
			}
		}
	}
}
