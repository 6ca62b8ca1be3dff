/*
 * Item lying in the world as an interactable. It holds one BaseItem plus a count of identical
 * copies. Interaction offers "Take item", or "Steal" with a red outline when the owner forbids
 * taking it. Picking up adds every copy to the interactor's inventory, reports theft to nearby AI,
 * notifies listeners and destroys the object. The component-saver methods store and restore
 * nothing. If the object is destroyed without being picked up, the held item is destroyed with it.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    public class ItemPickup : MonoBehaviour, IInteractable, IComponentSaver, IOwnable
    {
        public BaseItem item;

        [SerializeField] private GameObject visualMeshObject;

        OwnedObject IOwnable.OwnedObject => owner;

        [SerializeField] public OwnedObject owner;

        [SerializeField] private MeshRenderer meshRenderer;
        /// <summary>
        /// Number of identical items; the first is item itself, and the rest are created new from
        /// its data at pickup.
        /// </summary>
        public int count = 1;

        private Bounds spawnedMeshBounds;
        /// <summary>
        /// Turns false only when Init(GameObject) finds no MeshRenderer.
        /// </summary>
        private bool foundBounds = true;
        /// <summary>
        /// Set on pickup so OnDestroy leaves alone the item that now belongs to the inventory.
        /// </summary>
        private bool pickedUp = false;

        [NonSerialized] public bool physicsEnabled = true;
        [NonSerialized] public GameObject visualOverridePrefab;
        [NonSerialized] public string spawnerGUID;

        public Action<CharacterBase, ItemPickup> OnPickup;

        public void Init() { }

        /// <summary>
        /// Takes its bounds from the first MeshRenderer on this object or its children; the
        /// spawnedMesh argument is not read.
        /// </summary>
        public void Init(GameObject spawnedMesh)
        {
            meshRenderer = GetComponentInChildren<MeshRenderer>();
            if (meshRenderer != null)
            {
                spawnedMeshBounds = meshRenderer.bounds;
            }
            else
            {
                foundBounds = false;
            }
        }

        public void CreateState()
        {
        }

        public ComponentState SaveState(SaveReason reason)
        {
            return null;
        }

        public void LoadState(ComponentState saveData, SaveReason reason)
        {
        }

        public float GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }

        /// <summary>
        /// Only an item that never reached an inventory is destroyed here.
        /// </summary>
        public void OnDestroy()
        {
            if (!pickedUp)
            {
                item.OnDestroy();
                item = null;
            }
        }

        /// <summary>
        /// Instantiates the item's pickup prefab, if it has one, and parents it at this object's
        /// local origin.
        /// </summary>
        public void CreateEditorVisual()
        {
            if (item.itemData.GetPickupPrefab())
            {
                visualMeshObject = Instantiate(item.itemData.GetPickupPrefab());
                visualMeshObject.transform.parent = transform;
                visualMeshObject.transform.localPosition = Vector3.zero;
                visualMeshObject.transform.localRotation = default(Quaternion);
            }
        }

        GameObject IInteractable.GameObject => gameObject;

        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            InteractionBaseData baseData = new InteractionBaseData();
            baseData.enabled = true;
            // A count of 3 shows as "(3) " before the item name; a count of 1 shows the name
            // alone.
            baseData.name = (count > 1 ? $"({count}) " : "") + item.itemData.GetItemName();
            baseData.outlineColor = InteractionOutlineColor.white;
            baseData.outlineRenderer = meshRenderer;
            if (IsIlligal(interactor))
            {
                baseData.outlineColor = InteractionOutlineColor.red;
            }

            return baseData;
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            var interactionData = new InteractionData();
            interactionData.enabled = true;
            interactionData.value = "Take item";
            // The interaction calls PickUpItem, the same path for both taking and stealing.
            interactionData.onInteract += PickUpItem;

            if (IsIlligal(interactor))
            {
                interactionData.illegal = true;
                interactionData.value = "Steal";
            }

            return interactionData;
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return item.GetAltPickupInteractionData(this, interactor);
        }

        private bool IsIlligal(CharacterBase interactor)
        {
            // Without an owner, taking is always legal.
            if (owner == null) return false;
            return owner.IsIlligal(interactor);
        }

        public void PickUpItem(CharacterBase interactor)
        {
            // Vertical offset for the theft message position: 0.25 by default, or half the mesh
            // height when bounds were found, so a 0.6-high mesh gives 0.3.
            Vector3 particleSpawnPosition = new Vector3(0, 0.25f, 0);
            if (foundBounds)
            {
                particleSpawnPosition = new Vector3(0, spawnedMeshBounds.size.y / 2f, 0);
            }

            // The theft is reported to AI at the item's position before the item moves into the
            // inventory.
            if (IsIlligal(interactor))
            {
                var message = new StealAIMessage();
                message.itemPickup = this;
                message.stolenItem = item;
                message.count = count;
                WorldSingleton<CharacterManager>.Instance.SendVisualAIMessage(interactor, transform.position + particleSpawnPosition, message);
                item.isStolen = true;
            }

            item.OnPickup(interactor);
            interactor.Inventory.AddItem(item, false, equipIfFirst: true);
            // Adds count - 1 new instances, so a count of 3 yields the original plus 2; each copy
            // is flagged stolen under the same ownership check.
            for (int i = 0; i < count - 1; i++)
            {
                BaseItem addItem = ItemData.CreateItemInstance(item.itemData);
                if (IsIlligal(interactor))
                {
                    addItem.isStolen = true;
                }

                addItem.OnPickup(interactor);
                interactor.Inventory.AddItem(addItem, false, equipIfFirst: true);
            }

            // Must be set before Destroy so OnDestroy does not destroy an item the inventory now
            // holds.
            pickedUp = true;

            OnPickup?.Invoke(interactor, this);
            MessagingSystem.SendMessage(typeof(ItemPickupMessage), interactor, this);
            interactor.TriggerOnPickup(this);
            
            Destroy(gameObject);
        }

        /// <summary>
        /// Linear scan over all registered GUID components, skipping null entries; it returns the
        /// first pickup whose spawnerGUID matches, or null.
        /// </summary>
        public static ItemPickup FindPickupWithSpawnerGUID(string guid)
        {
            foreach (KeyValuePair<string, GuidComponent> entry in GuidComponentRegistrar.RegisteredComponents)
            {
                var itemPickup = entry.Value?.GetComponent<ItemPickup>();
                if (itemPickup != null && itemPickup.spawnerGUID == guid)
                {
                    return itemPickup;
                }
            }

            return null;
        }
    }
}
