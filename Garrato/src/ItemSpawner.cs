/*
 * Places one item pickup in the scene from an item definition, and shows a preview mesh in the
 * editor that is not saved. Spawn builds an item instance and adds any listed enchantments when
 * the item is equippable. It then spawns the pickup at this transform and stores the pickup's
 * GUID. SpawnedItem uses that GUID to find the pickup again through the registrar once the cached
 * reference is gone. Ownership is written into a new owner object on the pickup.
 */
using UnityEngine;
using System.Collections.Generic;
using Garrato.Item;

namespace Garrato
{
    [UnityEngine.SelectionBase]
    public class ItemSpawner : Spawner, IOwnable
    {
        public ItemData itemData;
        public List<LeveledEnchantmentData> enchantments;
        public OwnedObject owner;

        public bool disablePhysics = true;
        public bool applyScale = true;

        public bool enableVisualOverride = false;
        public GameObject visualOverride;

        OwnedObject IOwnable.OwnedObject => owner;

        ItemPickup spawnedItem;
        public ItemPickup SpawnedItem
        {
            get
            {
                // The cached reference is null before the first lookup or once the pickup is
                // destroyed, so it is looked up again by spawnedID; the result stays null when no
                // object with that GUID is registered.
                if (spawnedItem == null)
                {
                    spawnedItem = GuidComponentRegistrar.FindComponent(spawnedID)?.GetComponent<ItemPickup>();
                }
                return spawnedItem;
            }
        }
        
        void OnDrawGizmos()
        {
            if (itemData != null)
                DevNote.DrawSlowGizmo(transform.position, "Item", Color.grey, 5, 20);
            else
                DevNote.DrawSlowGizmo(transform.position, "Null Item", Color.red, 10, 30);
        }

        protected override float GetSpawnerAsyncCost(SceneSaver.StackMode stackMode)
        {
            // Only loading is given a cost (0.5); saving and any other stack mode cost nothing.
            if(stackMode == SceneSaver.StackMode.load)
                return 0.5f;
            return 0;
        }

        public override void SpawnEditorVisual()
        {
            if (itemData == null)
                return;
            // A mesh list with no owner is treated as not yet initialised, so Init(true) must run
            // before SpawnEditorMesh can use it.
            if(itemData.pickupMeshList.owner == null)
                itemData.Init(true);
            gameObject.name = itemData.itemName.Get() + " Spawner";
            editorVisual = itemData.SpawnEditorMesh(transform);
            // DontSave keeps the preview object out of the saved scene.
            editorVisual.hideFlags = HideFlags.DontSave;
            editorVisual.name = "Editor Item Visual";
            editorVisual.transform.parent = transform;
            editorVisual.transform.localPosition = Vector3.zero;
            editorVisual.transform.localRotation = default(Quaternion);
        }


        public override void Spawn()
        {
            if (itemData != null)
            {
                string spawnerGuid = GetComponent<GuidComponent>()?.GuidString;
                BaseItem item = ItemData.CreateItemInstance(itemData);
                item.spawnerGUID = spawnerGuid;
                // Enchantments are applied only to equippable items; for any other item kind the
                // list is ignored.
                if (enchantments.Count > 0 && item is EquipItem eq)
                    foreach (var enchant in enchantments)
                        (item as EquipItem).AddEnchantment(enchant.enchantment, enchant.level);
                // Physics is passed inverted from disablePhysics, and the override visual is
                // passed only while enableVisualOverride is set, otherwise null.
                ItemPickup itemPickup = BaseItem.SpawnPickupItem(item, transform, !disablePhysics, enableVisualOverride ? visualOverride : null, spawnerGuid);
                spawnedObject = itemPickup.gameObject;
                if(applyScale)
                    spawnedObject.transform.localScale = transform.lossyScale;

                spawnedItem = itemPickup;
                spawnedID = itemPickup.GetComponent<GuidComponent>().GuidString;
                if (owner != null)
                {
                    // A separate OwnedObject is given to the pickup rather than the spawner's own
                    // instance, with both owner fields assigned across.
                    OwnedObject newOwner = new OwnedObject();
                    newOwner.factionOwners = owner.factionOwners;
                    newOwner.characterOwners = owner.characterOwners;
                    itemPickup.owner = newOwner;
                }
            }
        }
    }
}
