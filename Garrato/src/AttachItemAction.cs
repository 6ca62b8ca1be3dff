/*
 * Attaches a random matching inventory item's collect mesh to a named avatar bone on the first
 * Update. For an NPC, it can later drop the item as a world pickup once the AI starts attacking or
 * fleeing. The initialized flag limits setup to one pass; after that, each frame only checks the
 * drop condition. Update returns true only when the chance roll or an empty filter result skips
 * the attachment. Otherwise it keeps running until OnStop destroys any mesh still attached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Attack Item Action")]
	public class AttachItemAction : CharacterAction
	{
		[SerializeField]
		private ItemFilter itemFilter;
		[SerializeField]
		private string boneId;
		[SerializeField, Range(0, 1)]
		private float chance = 1f;
		[SerializeField]
		private bool dropWhenNotIdle;
		[SerializeField]
		private float scale = 1f;
		[SerializeField]
		private VisualEffect onDropVFX;

		private Item.BaseItem selectedItem;
		private GameObject spawnedMesh;
		private NonPlayerCharacter npc;
		private bool initialized;

		public override bool Update()
		{
			if(!initialized)
			{
				initialized = true;
				npc = character as NonPlayerCharacter;
				// Random.value lies in [0,1], so a chance of 1 never skips and a chance of 0.25
				// skips about three times in four.
				if(UnityEngine.Random.value > chance)
				{
					return true;
				}
				Transform bone = character.avatar.FindBone(boneId);
				if(bone == null)
				{
					throw new Exception("AttachItemAction :: Cannot find bone " + boneId);
				}
				List<ItemStack> filteredItems = itemFilter.GetMatchingItems(character.Inventory);
				if(filteredItems.Count == 0)
				{
					return true;
				}
				selectedItem = filteredItems[UnityEngine.Random.Range(0, filteredItems.Count)].Item;
				spawnedMesh = selectedItem.SpawnCollectMesh(bone, false);
				spawnedMesh.transform.localRotation = Quaternion.identity;
				spawnedMesh.transform.localScale = new Vector3(scale, scale, scale);
			}

			if(spawnedMesh != null && npc != null && dropWhenNotIdle)
			{
				if(npc.aiController.isAttacking || npc.aiController.isFleeing)
				{
					// Dropping removes one unit from the inventory and spawns a pickup at the
					// bone's position before handing it to the current map's cell placement.
					Transform bone = character.avatar.FindBone(boneId);
					onDropVFX.PlayEffect(bone.position, character);
					GameObject.Destroy(spawnedMesh);
					character.Inventory.RemoveItem(selectedItem, 1, false, true);
					var item = Item.BaseItem.SpawnPickupItem(selectedItem, null, true, null, null);
					item.transform.position = bone.transform.position;
					WorldManager.instance.currentMap.MoveGameObjectToCell(item.gameObject);
				}
			}
			
			return false;
		}

		public override void OnStop()
		{
			if(spawnedMesh != null)
			{
				GameObject.Destroy(spawnedMesh);
			}
		}
	}
}
