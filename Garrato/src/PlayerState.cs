/*
 * Save data for the player character, including any dialog in progress and the tutorials already
 * seen. Rebuilding from a record spawns a new player at the recorded position, rotation and map,
 * then loads this state into it.
 */
using System;
using System.Collections.Generic;
using Garrato.Dialog;
using Garrato.RecordSystem;
using Pathfinding;
using Pathfinding.RVO;
using Sirenix.Serialization;
using UnityEngine;

namespace Garrato
{
	[System.Serializable]
	public class PlayerState : CharacterBaseState
	{
		/// <summary>
		/// This field is excluded from Unity serialization and saved by Odin's serializer instead.
		/// </summary>
		[NonSerialized, OdinSerialize]
		public EnteredDialogState enteredDialogState;
		
		public List<string> seenTutorials;
		
		public override GameObject RecordConstruct(CharacterRecord record, SaveReason reason, CharacterData characterDataOverride = null)
		{
			// The override is used when it converts to true; otherwise the character data is built
			// from the stored parameter.
			var cd = characterDataOverride ? characterDataOverride : (CharacterData)ParameterizedObject.CreateInstanceFromState(characterDataParameter, null);
			
			var instance = PlayerCharacter.SpawnPlayer(record.transform.position, record.transform.rotation, record.transform.GetMapData(), cd, instanceData);
			// The record is attached before LoadState runs, so loading sees the new player already
			// linked to its record.
			instance.Record = record;
			instance.LoadState(this, reason);
			return instance.gameObject;
		}
	}
}
