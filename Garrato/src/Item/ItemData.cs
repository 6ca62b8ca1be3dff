using UnityEngine;
using System.Collections.Generic;
using Garrato.Animation;
using Garrato.Audio;

namespace Garrato.Item
{
    /// <summary>
    /// ItemData ScriptableObject is visual data and other settings for an item. 
    /// Its type defaults to BaseItem but one can create their own ItemData class with another item type
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Item/Simple Item")]
    public class ItemData : ParameterizedObject
    {
        /// <summary>
        /// Item name. Can include the follows strings in formatting to be replaced in localization:
        /// For spell slates ({lvl} for level, {name} for spell name)
        /// </summary>
        public Parameter<string> itemName = new Parameter<string>();

        public Parameter<string> description = new Parameter<string>();

        /// <summary>
        /// Whether or not the item can be stacked in inventory. 
        /// </summary>
        public Parameter<bool> stackable = new Parameter<bool>();

        /// <summary>
        /// Stops item from being visible in inventory GUI
        /// </summary>
        public Parameter<bool> hideInGUI = new Parameter<bool>();

        /// <summary>
        /// Whether item will be available in the inventory GUI categories Quest tab
        /// </summary>
        public Parameter<bool> questItem = new Parameter<bool>();

        /// <summary>
        /// Assorted list of prefabs to spawn when item is dropped in level
        /// </summary>
        public Parameter<List<GameObject>> pickupMeshList = new Parameter<List<GameObject>>();

        /// <summary>
        /// The spawned mesh will be a child of hand joint for this entities visual transform.
        /// The visual transform is set to a specific transform via a script callback
        /// </summary>
        public Parameter<List<GameObject>> inventoryVisualMesh = new Parameter<List<GameObject>>();

        /// <summary>
        /// The container transform that visual mesh will be a child of
        /// </summary>
        public Parameter<GameObject> inventoryVisualContainer = new Parameter<GameObject>();

        /// <summary>
        /// Icon in inventory GUI item list
        /// </summary>
        public Parameter<Sprite> icon = new Parameter<Sprite>();

        /// <summary>
        /// Icon in self-named quickslot
        /// </summary>
        public Parameter<Sprite> quickslotIcon = new Parameter<Sprite>();

        /// <summary>
        /// Inventory GUI category
        /// </summary>
        public Parameter<ItemCategory> category = new Parameter<ItemCategory>();

        /// <summary>
        /// Money value of item. 
        /// If a value is set and no cost overridden in inventory then item becomes a shop item sellable in stores
        /// </summary>
        public Parameter<int> moneyValue = new Parameter<int>();

        /// <summary>
        /// Item weight used for encumberance
        /// </summary>
        public Parameter<float> weight = new Parameter<float>();

        /// <summary>
        /// Audio clips to be played when item is picked up. Which clip is played is random
        /// </summary>
        public Parameter<List<RaltadexAudioClip>> pickupSounds = new Parameter<List<RaltadexAudioClip>>();

        /// <summary>
        /// Determines if the parent is different from the overriden type.
        /// This is so the editor knows when to show the item type dropdown
        /// </summary>
        [SerializeField, HideInInspector]
        public bool isNotEqualToParent = false;

        /// <summary>
        /// Reports whether any pickup prefab or any of its child transforms is marked static. Null
        /// entries are skipped, and an empty or null list counts as not static.
        /// </summary>
        private bool PickupMeshesAreStatic()
        {
            // Both a null parameter and an empty list count as nothing static.
            if (pickupMeshList == null || pickupMeshList.Get().Count == 0) { return false; }

            foreach (var mesh in pickupMeshList.Get())
            {
                if (mesh == null) { continue; }
                if (mesh.isStatic) { return true; }
                // GetComponentsInChildren also returns the root's own Transform, so the root is
                // checked a second time here.
                foreach (var childTransforms in mesh.GetComponentsInChildren<Transform>())
                {
                    if (childTransforms.gameObject.isStatic) { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when pickup meshes are required but the list is missing, empty or holds a
        /// null entry. Item types that override PickupMeshesRequired to false never report a
        /// problem.
        /// </summary>
        private bool PickupMeshesIsNullOrEmpty()
        {
            // Returns early so item types that opt out are never flagged.
            if (!PickupMeshesRequired()) { return false; }

            if (pickupMeshList == null || pickupMeshList.Get().Count == 0) { return true; }

            foreach (var mesh in pickupMeshList.Get())
            {
                // A single null slot is enough to count the list as incomplete.
                if (mesh == null) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Can be overriden for certain item types obscured/scaled mesh for collection is ok
        /// </summary>
        protected virtual bool PickupMeshesRequired()
        {
            return true;
        }

        /// <summary>
        /// Name shown in inventory in editor terms, not in levels
        /// </summary>
        public override string GetEditorName()
        {
            return itemName.Get();
        }

        /// <summary>
        /// Name shown in inventory when item is collected
        /// </summary>
        public virtual string GetItemName()
        {
            return itemName.Get() ?? "";
        }

        /// <summary>
        /// Type of the item that creates this ItemData
        /// </summary>
        public virtual System.Type GetItemType()
        {
            return typeof(BaseItem);
        }

        /// <summary>
        /// Builds the runtime item through the type reported by GetItemType, which must derive from
        /// BaseItem and have a parameterless constructor. Otherwise the cast or Activator throws.
        /// </summary>
        public static BaseItem CreateItemInstance(ItemData data, ItemState state = null)
        {
            // Uses Unity's bool operator, so destroyed assets are treated like null and give null
            // back.
            if (!data) { return null; }

            BaseItem newItem = (BaseItem)System.Activator.CreateInstance(data.GetItemType());

            // itemData is assigned before Init because Init and the state calls read from the
            // data.
            newItem.itemData = data;
            newItem.Init();

            // A saved state is restored as it is. Only brand-new items go through CreateState,
            // which is where subclasses roll random stats.
            if (state != null)
            {
                newItem.LoadState(state);
            }
            else
            {
                newItem.CreateState();
            }

            return newItem;
        }

        public void OnDrop(Vector3 position)
        {

        }

        /// <summary>
        /// Only the first entry is ever returned, even though the list can hold several prefabs.
        /// </summary>
        public virtual GameObject GetPickupPrefab()
        {
            var list = pickupMeshList.Get();
            int prefabIndex = 0;

            // A null or empty list, or a null first slot, gives null instead of an index
            // exception.
            if (list == null || list.Count == 0 || list[prefabIndex] == null) { return null; }

            return list[prefabIndex];
        }

        public virtual GameObject GetInventoryPrefab()
        {
            var list = inventoryVisualMesh.Get();
            int prefabIndex = 0;

            if (list == null || list.Count == 0 || list[prefabIndex] == null) { return null; }

            return list[prefabIndex];
        }

        /// <summary>
        /// Called when a map maker assigns item in editor
        /// </summary>
        public virtual GameObject SpawnEditorMesh(Transform parent = null)
        {
            var prefab = GetPickupPrefab();

            // Returns an empty GameObject rather than null, so callers always get an object to
            // parent or place.
            if (prefab == null) { return new GameObject(); }

            GameObject result;

            // Instantiate with a parent keeps Unity's default world-position handling.
            if (parent != null)
            {
                result = Instantiate(prefab, parent);
            }
            else
            {
                result = Instantiate(prefab);
            }

            return result;
        }
    }
}
