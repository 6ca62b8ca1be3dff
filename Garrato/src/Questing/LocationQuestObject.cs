/*
 * Describes a circular area on one map and raises enter, leave and first-discovery callbacks per
 * character. Callers register handlers with StartTracking for a character record. Update then
 * polls each tracked character's spawned body, compares the inside test with the previous result,
 * and fires callbacks only on transitions. Discovery flags survive saves: SaveState returns them
 * keyed by record ID, and LoadState keeps that dictionary so later StartTracking calls restore the
 * flag. Initialize and LoadState both replace the tracking table, which drops existing
 * registrations.
 */
using System.Collections.Generic;
using System;
using Garrato.RecordSystem;
using Drawing;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Profiling;

namespace Garrato.Questing
{
    [System.Serializable]
    public class LocationQuestObject : QuestObject
    {
        [SerializeField] public Vector3 locationPosition;
        [SerializeField] public Vector3 locationRotation;
        [SerializeField] public MapData locationMap;
        /// <summary>
        /// Inside tests use strict less-than, so a point exactly radius away counts as outside.
        /// </summary>
        [SerializeField] public float radius;
        [SerializeField] public bool enableRotation;

        /// <summary>
        /// When set, IsCharacterInside compares horizontal distance only.
        /// </summary>
        [SerializeField] public bool ignoreY = true;

        /// <summary>
        /// Per-character handlers and state, created on the first StartTracking call for that
        /// record.
        /// </summary>
        private Dictionary<RecordReference, CharacterTrackingEvents> trackings;
        /// <summary>
        /// Discovery flags from LoadState, keyed by record ID; read by StartTracking and written
        /// back into by SaveState.
        /// </summary>
        private Dictionary<RecordID, bool> cachedDiscoveries;
        private Vector2Int[] cellPointBuffer;

        public LocationQuestObject(int id) : base(id)
        {
        }

        public void StartTracking(RecordReference characterRecord, Action onEnter, Action onLeave, Action onDiscover)
        {
            if (characterRecord == null)
                return;

            // Created here so StartTracking works even before Initialize or LoadState has built
            // the table.
            if (trackings == null)
                trackings = new();

            if (!trackings.ContainsKey(characterRecord))
            {
                trackings[characterRecord] = new CharacterTrackingEvents();
                trackings[characterRecord].cachedReference = new();
                trackings[characterRecord].cachedReference.SetReference(characterRecord);

            }

            // Delegates combine, so registering the same handler twice makes it fire twice per
            // event.
            trackings[characterRecord].onEnter += onEnter;
            trackings[characterRecord].onLeave += onLeave;
            trackings[characterRecord].onDiscover += onDiscover;
            // Restores the saved discovery flag, so a character who discovered the area before a
            // load does not trigger onDiscover again.
            if (cachedDiscoveries != null && cachedDiscoveries.ContainsKey(characterRecord.RecordID))
            {
                trackings[characterRecord].hasDiscovered = cachedDiscoveries[characterRecord.RecordID];
            }
        }
        public void StopTracking(RecordReference characterRecord, Action onEnter, Action onLeave, Action onDiscover)
        {
            if (characterRecord == null)
                return;
            if (trackings == null)
                trackings = new();
            if (!trackings.ContainsKey(characterRecord))
                return;

            // The entry, with its discovery and inside flags, stays in the table after its
            // handlers are removed.
            trackings[characterRecord].onEnter -= onEnter;
            trackings[characterRecord].onLeave -= onLeave;
            trackings[characterRecord].onDiscover -= onDiscover;
        }
        public override object SaveState()
        {

            // A loaded dictionary is reused and updated in place, so records that were loaded but
            // are no longer tracked keep their saved flags.
            var discovers = cachedDiscoveries ?? new Dictionary<RecordID, bool>();

            foreach (var key in trackings)
            {
                discovers[key.Key.RecordID] = key.Value.hasDiscovered;
            }

            return discovers;
        }
        public override void LoadState(object state)
        {
            if (state == null)
                return;
            // Discards current registrations; trackers must call StartTracking again to pick up
            // the restored flags.
            trackings = new();
            cachedDiscoveries = (Dictionary<RecordID, bool>)state;
        }
        public bool IsCharacterInside(CharacterBase character)
        {
            if (character == null)
                return false;

            var characterPos = character.transform.position;
            var location = locationPosition;

            // Example: a character at (3, 10, 4) and a location at (0, 0, 0) become (3, 0, 4) and
            // (0, 0, 0), distance 5, so radius 5 is outside and radius 5.1 is inside.
            if (ignoreY)
            {
                characterPos.y = 0;
                location.y = 0;
            }

            // The loaded map must also be this area's map.
            return locationMap == WorldManager.instance.loadedMap && Vector3.Distance(characterPos, location) < radius;
        }
        /// <summary>
        /// Uses full 3D distance and no map check, unlike IsCharacterInside.
        /// </summary>
        public bool IsPositionInside(Vector3 position)
        {
            return Vector3.Distance(position, locationPosition) < radius;
        }
        public bool HasCharacterDiscovered(CharacterBase character)
        {
            if (character == null)
                return false;
            var record = character?.Record?.GetReference();
            if (!trackings.ContainsKey(record))
                return false;
            return trackings[record].hasDiscovered;
        }

        public override void Initialize(QuestInstance instance)
        {
            trackings = new();
        }

        public override void Update()
        {
            if (trackings == null)
                trackings = new();
            foreach (var key in trackings)
            {
                // Characters whose record is missing or not currently spawned are skipped without
                // touching their inside flag, so the next transition is measured from their last
                // spawned result.
                CharacterRecord record = key.Value.cachedReference.Record;
                if (record?.SpawnedCharacter == null)
                    continue;
                bool isInside = IsCharacterInside(record.SpawnedCharacter);

                // Entering fires onEnter every time and onDiscover only on the first entry;
                // hasDiscovered is set after that callback runs.
                if (isInside && !key.Value.isInside)
                {
                    key.Value.onEnter?.Invoke();
                    if (!key.Value.hasDiscovered)
                    {
                        key.Value.onDiscover?.Invoke();
                        key.Value.hasDiscovered = true;
                    }
                }
                else if (!isInside && key.Value.isInside)
                {
                    key.Value.onLeave?.Invoke();
                }

                // Kept for the next Update's edge comparison.
                key.Value.isInside = isInside;
            }
        }
        public override void DrawGizmos(bool editorScene, bool hideLabels)
        {
            // Draws only in play mode and only when the area's map is loaded: a centre dot with
            // its label, the radius circle with a radius line, and a facing line when rotation is
            // enabled.
            if (!editorScene)
            {
                if (locationMap != WorldManager.instance.loadedMap)
                    return;

                Drawing.Draw.ingame.CircleXZ(locationPosition, 0.1f, Color.green);
                Drawing.Draw.ingame.Label2D(locationPosition + new Vector3(0, 0.2f, 0), objectName, 15, Color.green);
                Drawing.Draw.ingame.CircleXZ(locationPosition, radius, Color.green);
                Drawing.Draw.ingame.Line(locationPosition, locationPosition + new Vector3(radius, 0, 0));
                if (enableRotation)
                {
                    Drawing.Draw.ingame.Line(locationPosition, locationPosition + Quaternion.Euler(locationRotation) * Vector3.forward);
                }
            }
        }

        public override SceneMarkerData[] CreateMarkerInstances(SceneMarkerData marker, QuestData questData)
        {
            var markerInstance = marker.CreateMarkerInstance(questData);
            // A single fixed marker at the area's centre on its map.
            markerInstance.SetTarget(locationPosition, locationMap.id);

            return new SceneMarkerData[] { markerInstance };
        }

        /// <summary>
        /// isInside holds the previous Update's result; hasDiscovered is what SaveState persists.
        /// </summary>
        private class CharacterTrackingEvents
        {
            public CachedRecordReference<CharacterRecord> cachedReference;
            public Action onDiscover;
            public Action onEnter;
            public Action onLeave;
            public bool hasDiscovered = false;
            public bool isInside = false;
        }
    }
}
