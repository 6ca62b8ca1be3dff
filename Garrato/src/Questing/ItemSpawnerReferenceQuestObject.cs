/*
 * Tracks a list of item spawner references for a quest, links each reference to the live item
 * pickup it spawns, and remembers which ones have been picked up. Initialize resets that state and
 * listens for GUID components being enabled. When an enabled component carries an ItemPickup whose
 * spawner GUID matches a reference, the pickup is stored under that reference's index and its
 * pickup event is hooked. Map markers read position and visibility through index-based lambdas, so
 * they follow the live pickup while it exists and otherwise fall back to the reference's last
 * known position.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;

namespace Garrato.Questing
{
    [Serializable]
    public class ItemSpawnerReferenceQuestObject : QuestObject
    {
        [StaticObjectReferenceFilter(typeof(ItemSpawner))] public List<StaticObjectReference> itemReferences = new List<StaticObjectReference>();

        // index in itemReferences, ItemPickup
        private Dictionary<int, ItemPickup> itemPickups = new Dictionary<int, ItemPickup>();
        /// <summary>
        /// Set to true for an index once its pickup fires; an index that is absent counts as not
        /// picked up.
        /// </summary>
        private Dictionary<int, bool> hasPickedUp = new Dictionary<int, bool>();

        int teleportIndex = 0;

        public ItemSpawnerReferenceQuestObject(int id) : base(id)
        {

        }
        public override void Initialize(QuestInstance instance)
        {
            // Fresh dictionaries drop the pickups and pickup flags from any earlier run, so every
            // marker is visible again until pickups are seen.
            itemPickups = new Dictionary<int, ItemPickup>();
            hasPickedUp = new Dictionary<int, bool>();


            // Removing before adding stops repeated Initialize calls from stacking duplicate
            // handlers.
            GuidComponentRegistrar.OnGUIDComponentEnable -= OnGUIDComponentEnable;
            GuidComponentRegistrar.OnGUIDComponentEnable += OnGUIDComponentEnable;
        }
        public override SceneMarkerData[] CreateMarkerInstances(SceneMarkerData marker, QuestData questData)
        {
            // The array has one slot per reference, and slots for invalid references stay null, so
            // index i in the result matches index i in itemReferences.
            var markerDatas = new SceneMarkerData[itemReferences.Count];
            for (int i = 0; i < itemReferences.Count; i++)
            {
                if (!itemReferences[i].IsValid())
                    continue;
                // The for-loop variable is shared by all iterations, so without this copy every
                // lambda would read its final value (itemReferences.Count) and index past the
                // list.
                int index = i;
                var markerInstance = marker.CreateMarkerInstance(questData);
                // The target is re-evaluated through GetItemWorldPosition, so the marker moves
                // with the spawned pickup.
                markerInstance.SetTarget(() => GetItemWorldPosition(index), Vector3.zero);
                markerInstance.enabledFunction = () => ShowItemMarker(index);
                markerDatas[i] = markerInstance;
            }

            return markerDatas;
        }
        public WorldPosition GetItemWorldPosition(int index)
        {
            WorldPosition pos = new WorldPosition();
            // Prefers the live pickup's transform; a destroyed pickup compares equal to null in
            // Unity, so the reference's last known position is used instead.
            if (itemPickups.ContainsKey(index) && itemPickups[index] != null)
            {
                pos.position = itemPickups[index].transform.position;
            }
            else if (itemReferences[index] != null)
            {
                pos.position = itemReferences[index].lastKnownPosition;

            }
            // The map always comes from the reference's last known map id, even when the position
            // came from the live pickup.
            pos.map = WorldManager.instance.worldData.GetMapById(itemReferences[index].lastKnownMap);
            return pos;
        }
        /// <summary>
        /// Same lookup order as GetItemWorldPosition but without the map: live pickup, then last
        /// known position, then Vector3.zero.
        /// </summary>
        public Vector3 GetItemPosition(int index)
        {
            if (itemPickups.ContainsKey(index) && itemPickups[index] != null)
            {
                return itemPickups[index].transform.position;

            }
            else if (itemReferences[index] != null)
            {
                return itemReferences[index].lastKnownPosition;

            }
            return Vector3.zero;
        }
        /// <summary>
        /// Marker enabled check: true until OnItemPickup has flagged this index, including for
        /// indices never seen.
        /// </summary>
        bool ShowItemMarker(int index)
        {
            if (hasPickedUp.ContainsKey(index) && hasPickedUp[index])
                return false;
            return true;
        }
        void OnItemPickup(CharacterBase character, ItemPickup pickup)
        {
            // Does not stop at the first match, so every reference sharing the pickup's spawner
            // GUID is flagged.
            for (int i = 0; i < itemReferences.Count; i++)
            {
                if (itemReferences[i].guid == pickup.spawnerGUID)
                {
                    hasPickedUp[i] = true;
                }
            }
        }
        void OnGUIDComponentEnable(GuidComponent component)
        {
            if (component == null)
                return;
            // GUID components without an ItemPickup are ignored.
            var itempickup = component.GetComponent<ItemPickup>();
            if (itempickup == null)
                return;
            for (int i = 0; i < itemReferences.Count; i++)
            {
                if (itemReferences[i] != null && itempickup.spawnerGUID == itemReferences[i].guid)
                {
                    // Replaces any earlier pickup stored for this index, and the return means only
                    // the first matching reference receives it.
                    itemPickups[i] = itempickup;
                    // Remove-then-add keeps a single OnPickup handler if the same pickup is
                    // enabled again.
                    itempickup.OnPickup -= OnItemPickup;
                    itempickup.OnPickup += OnItemPickup;
                    return;
                }
            }
        }

        public override void DrawGizmos(bool editorScene, bool hideLabels)
        {
            foreach (var itemReference in itemReferences)
            {
                Vector3 itemPos = itemReference.lastKnownPosition;

                string label = objectName;
                if (!itemReference.IsValid())
                    label += " (Invalid Ref)";
                else if (itemReference.IsDeleted())
                    label += " (Deleted)";
                else if (itemReference.TryGetObject() == null)
                    label += " (Unloaded)";

                // Nothing is drawn in the editor scene; in play, drawing needs a world manager and
                // the reference's last known map to be the loaded map.
                if (!editorScene)
                {
                    if (WorldManager.instance == null)
                        return;
                    if (itemReference.lastKnownMap != WorldManager.instance.loadedMap.id)
                        return;

                    Drawing.Draw.ingame.CircleXZ(itemPos, 0.1f, Color.green);
                    if (!hideLabels)
                        Drawing.Draw.ingame.Label2D(itemPos + new Vector3(0, 0.2f, 0), label, 15, Color.green);

                }
            }
        }
    }
}
