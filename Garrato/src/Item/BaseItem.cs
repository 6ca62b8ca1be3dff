/*
 * Defines the shared behaviour of an inventory item. It wraps an ItemData asset and finds its
 * owner character through the inventory field, and gives overridable defaults for tooltips, icons,
 * value, weight, stacking and inventory callbacks. Save and load carry only the stolen flag, and
 * SaveState returns null for an item that isn't stolen, so subclasses that add state must handle a
 * null base result. SpawnPickupItem builds a world pickup. It calls SpawnCollectMesh for the
 * visual and strips the visual's colliders. Then it adds the ItemPickup, an optional Rigidbody, a
 * BoxCollider fitted to the mesh and the save components, and it fires OnPickupCreate last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garrato.UI;
using Garrato.Avatar;

namespace Garrato.Item
{
	[System.Serializable]
	public class BaseItem : ITooltipOwner
	{
		/// <summary>
		/// The owning inventory. When it is null, Character and CharacterAvatar return null.
		/// </summary>
		public Inventory inventory;
		/// <summary>
		/// Backing field shared with subclasses, whose own itemData properties cast it to their
		/// data type.
		/// </summary>
		protected ItemData m_itemData;
		/// <summary>
		/// The only value the base SaveState writes. It also splits stacks, because IsStackableWith
		/// refuses items whose flags differ.
		/// </summary>
		public bool isStolen;

		/// <summary>
		/// When true, AllowRemoval returns false whatever the item data says.
		/// </summary>
		public bool forceDisableRemoval = false;
		public bool forceHideInGUI = false;
		public string spawnerGUID;
		/// <summary>
		/// Invoked by OnPickupCreate with the pickup root after SpawnPickupItem has finished
		/// assembling it.
		/// </summary>
		public System.Action<GameObject> OnPickupCreateEvent;

		public virtual ItemData itemData
        {
			set
            {
				m_itemData = value;
            }
			get => m_itemData;
        }

		public CharacterBase Character
        {
            get
            {
				if(inventory == null)
                {
					return null;
                }
				return inventory.OwnerChar;
            }
        }

		public ICharacterAvatarOwner CharacterAvatar
		{
			get
			{
				if (inventory == null)
				{
					return null;
				}
				return inventory.AvatarOwner;
			}
		}

		public virtual void Init() { }
		public virtual void CreateState() { }
		/// <summary>
		/// A null state leaves isStolen as it was.
		/// </summary>
		public virtual void LoadState(ItemState state)
		{
			if (state != null)
			{
				isStolen = state.isStolen;
			}
		}

		/// <summary>
		/// Returning null means an item that isn't stolen has nothing to save. Subclasses that add
		/// data create their own state object when the base returns null.
		/// </summary>
		public virtual ItemState SaveState()
		{
			if (!isStolen)
			{
				return null;
			}
			else
			{
				return new ItemState()
				{
					isStolen = isStolen
				};
			}
		}

		/// <summary>
		/// A quest item held in the player's own inventory can't be removed. Otherwise removal
		/// depends only on forceDisableRemoval.
		/// </summary>
		public virtual bool AllowRemoval()
        {
			if(itemData.questItem.Get() && inventory != null && inventory.OwnerChar == PlayerCharacter.instance)
            {
				return false;
            }
			return !forceDisableRemoval;
        }

		public virtual bool CanEquip() { return true; }
		public virtual void OnReversePickpocketed() { }

        public virtual bool IsVisibleInGUI()
        {
			if (forceHideInGUI) return false;
			// With no itemData the null-conditional makes the comparison null == false, which is
			// false, so the item counts as hidden.
			return itemData?.hideInGUI.Get() == false;
		}

		public virtual InteractionData GetAltPickupInteractionData(ItemPickup pickup, CharacterBase interactor)
		{
			return new InteractionData();
		}

		public virtual int GetFullItemMoneyValue() 
		{
			return itemData.moneyValue.Get();
		}

		public virtual float GetFullItemWeight() 
		{ 
			return itemData.weight.Get();
		}

		public virtual string GetTooltipItemType() { return null; }
		public virtual string GetTooltipDescription() { return itemData.description.Get(); }

		/// <summary>
		/// The tooltip's rows: the item type (none by default) and the description.
		/// </summary>
		public List<string> GetTooltipData() { return new List<string> { GetTooltipItemType(), GetTooltipDescription() }; }
		public string GetTooltipName() { return GetFullItemName(); }

		public virtual List<InputPanelContext.InputPanelOption> GetInputs()
		{
			return new List<InputPanelContext.InputPanelOption>();
		}

		public virtual string GetFullItemName()
		{
			// A missing name becomes an empty string, so callers never get null from this base
			// version.
			return itemData.itemName.Get() ?? "";
		}

		public virtual Sprite GetIcon()
        {
            if (itemData.icon.Get() != null)
            {
				return itemData.icon.Get();
            }
			// Falls back to the category's default icon when the item has none. The result is null
			// if the category is also missing.
			return itemData.category.Get()?.defaultItemIcon;
        }

		public Color GetIconColor()
        {
			// White when the item has no category.
			return itemData.category.Get()?.categoryColor ?? Color.white;
        }

		public virtual List<ItemStatInfo> GetItemStatInfos()
        {
			return new List<ItemStatInfo>();
		}

		/// <summary>
		/// With isInventory set, the inventory prefab replaces the pickup prefab only when one
		/// exists. If neither prefab exists, the method logs an error and returns an empty
		/// GameObject rather than null, so callers can still position it.
		/// </summary>
		public virtual GameObject SpawnCollectMesh(Transform parent, bool isInventory = false)
		{
			GameObject collectGO;

			GameObject prefab = itemData.GetPickupPrefab();
			if(isInventory)
            {
				var inventoryPrefab = itemData.GetInventoryPrefab();
				if(inventoryPrefab != null)
                {
					prefab = inventoryPrefab;
				}
            }

			if (prefab == null)
			{
				Debug.LogError($"Trying to spawn item mesh for {itemData.itemName.Get()}, but this mesh does not exist", parent);

				return new GameObject();
			}

			if (parent != null)
			{
				collectGO = UnityEngine.Object.Instantiate(prefab, parent);
			}
			else
			{
				collectGO = UnityEngine.Object.Instantiate(prefab);
			}

			Renderer[] renderers = collectGO.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers)
			{
				// Clears the static flag on every renderer in the new instance so the spawned mesh
				// can be moved.
				renderer.gameObject.isStatic = false;
			}

			return collectGO;
		}

		/// <summary>
		/// Builds a pickup under an empty root named "Collect Item". enablePhysics chooses between
		/// a Rigidbody with a solid collider and a trigger collider with no Rigidbody.
		/// </summary>
		public static ItemPickup SpawnPickupItem(BaseItem item, Transform parent = null, bool enablePhysics = true, GameObject visualOverrideObject = null, string spawnerID = null)
		{
			GameObject collectGO = new GameObject("Collect Item");
			collectGO.transform.parent = parent;

			// Always the pickup prefab here, never the inventory one.
			GameObject mesh = item.SpawnCollectMesh(collectGO.transform, false);
			mesh.transform.localPosition = Vector3.zero;
			mesh.transform.localRotation = new Quaternion();
			mesh.name = "Item Pickup Mesh";
			mesh.layer = GarratoGame.itemLayer;

			if (parent != null)
			{
				collectGO.transform.parent = parent;
				collectGO.transform.localPosition = Vector3.zero;
				collectGO.transform.localRotation = new Quaternion();
			}

			mesh.layer = GarratoGame.itemLayer;

			// Colliders from the prefab are destroyed so that only the BoxCollider added to the
			// root below handles contact.
			Collider[] colliders = mesh.GetComponentsInChildren<Collider>();
			foreach(Collider col in colliders)
            {
				GameObject.Destroy(col);
            }

			ItemPickup pickup = collectGO.AddComponent<ItemPickup>();
			pickup.spawnerGUID = spawnerID;
			pickup.item = item;
			pickup.physicsEnabled = enablePhysics;
			pickup.Init(mesh);
			if (enablePhysics)
			{
				collectGO.AddComponent<Rigidbody>();
			}
			BoxCollider mc = collectGO.AddComponent<BoxCollider>();
			MeshRenderer mr = mesh.GetComponentInChildren<MeshRenderer>();
			// The box is fitted to the first MeshRenderer's world bounds, converted into that
			// renderer's local space. Each axis is then scaled by the renderer's local scale and
			// raised to at least minItemCollisionSize. For example, a 0.02 × 0.3 × 0.3 mesh at
			// unit scale with a minimum of 0.1 gets a 0.1 × 0.3 × 0.3 box. Without a MeshRenderer
			// the box keeps its default size.
			if (mr != null)
			{
				mc.center = mr.transform.InverseTransformPoint(mr.bounds.center);
				mc.size = mr.transform.InverseTransformVector(mr.bounds.size);

				float minSize = GarratoMasterData.Instance.minItemCollisionSize;
				mc.size = new Vector3(Mathf.Max(mc.size.x * mr.transform.localScale.x, minSize), Mathf.Max(mc.size.y * mr.transform.localScale.y, minSize), Mathf.Max(mc.size.z * mr.transform.localScale.z, minSize));
			}
			// Without physics the collider is a trigger, so the pickup detects overlaps without
			// blocking anything.
			mc.isTrigger = !enablePhysics;

			collectGO.AddComponent<GuidComponent>();
			collectGO.AddComponent<CollectItemSaver>();

			// Runs last, so OnPickupCreateEvent handlers see the fully assembled pickup.
			item.OnPickupCreate(collectGO);
			return pickup;
		}

		public virtual void OnPickupCreate(GameObject pickup)
		{
			OnPickupCreateEvent?.Invoke(pickup);
		}

		public virtual void OnPickup(CharacterBase character)
		{
			character.PlaySound(itemData.pickupSounds.Get(), 1f, true, MixerGroup.sfx);
		}

		/// <summary>
		/// Stacking needs matching stolen flags and, by default, the very same ItemData reference.
		/// </summary>
		public virtual bool IsStackableWith(BaseItem item)
        {
			if(item == null)
            {
				return false;
            }
			if(item.isStolen != isStolen)
            {
				return false;
            }
			return IsStackable(item.itemData);
        }

		public bool IsItemEqual(ItemData other)
		{
			// This is a reference comparison: two distinct ItemData assets with identical contents
			// are not equal.
			if(other == itemData)
            {
				return true;
            }
			return false;
		}

		public virtual bool IsStackable(ItemData other)
		{
			return IsItemEqual(other);
		}
		public virtual BaseItem Copy()
		{
			// Instantiate clones the ItemData asset so the new item has its own data. The source's
			// parent is then set on the clone's data.
			var result = ItemData.CreateItemInstance(UnityEngine.Object.Instantiate(itemData), null);
			result.itemData.parent = itemData.parent;
			return result;
		}


        #region Item Callbacks
        // Item Callbacks
        public virtual void OnAddToInventory(bool mute = false)
        {

		}
        public virtual void OnRemoveFromInventory(bool mute = false)
        {

		}
		public virtual bool IsSelected() => false;
		public virtual bool OnInventorySelect(int mouse) { return false; }

		public virtual bool OnInventoryUnselect(int mouse) { return false; }
		#endregion

		/// <summary>
		/// Clears the data reference. Members that read itemData, such as GetIcon or
		/// GetFullItemName, need data assigned.
		/// </summary>
		public virtual void OnDestroy()
		{
			itemData = null;
		}
    }
}
