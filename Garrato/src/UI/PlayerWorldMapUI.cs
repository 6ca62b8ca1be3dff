/*
 * Drives the player's world map screen. On enable it picks the map to show, which is the current
 * map's override when one exists and overriding is on and the current map otherwise, and hands it
 * with a player compass icon to WorldMapUI. Icons come from three sources: entered locations of
 * the displayed map, portals in discovered cells of a linked source map whose other end lies on
 * the displayed map, and the player's custom markers. Clicking the map opens a dialog to name and
 * create a marker, and clicking a marker offers to delete it; both rebuild the icons. The
 * ignoreInput flag blocks further clicks while a dialog is open, until IgnoreInputFrame's reset
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Garrato.RecordSystem;
using Garrato.Utility;

namespace Garrato.UI
{
    public class PlayerWorldMapUI : MonoBehaviour
    {
        public bool enableIcons = true;
        public WorldMapUI mapUI;
        public GameObject locationPrefab;
        public GameObject playerCompassPrefab;
        public Sprite customMarker;
        public bool enableOverriding = true;

        /// <summary>
        /// spawnedIcons holds the instantiated GameObjects so they can be destroyed; icons pairs
        /// each one with its world position for WorldMapUI.
        /// </summary>
        List<GameObject> spawnedIcons = new List<GameObject>();
        List<WorldMapIcon> icons = new List<WorldMapIcon>();
        GameObject spawnedPlayerIcon;

        bool ignoreInput;
        MapData displayedMap;

        public void OnEnable()
        {
            spawnedPlayerIcon = GameObject.Instantiate(playerCompassPrefab);
            var playerIcon = new WorldMapIcon(spawnedPlayerIcon, PlayerCharacter.instance.transform.position);
            
            if (WorldManager.instance.currentMap.mapSettings.mapOverride != null && enableOverriding)
            {
                displayedMap = WorldManager.instance.currentMap.mapSettings.mapOverride;
                mapUI.Init(WorldManager.instance.currentMap.mapSettings.mapOverride, true, playerIcon);
            }
            else
            {
                displayedMap = WorldManager.instance.currentMap;
                mapUI.Init(WorldManager.instance.currentMap, false, playerIcon);
            }

            if (enableIcons)
            {
                // Removing before adding keeps a single subscription when the component is enabled
                // again.
                mapUI.onClick -= OnMapClick;
                mapUI.onClick += OnMapClick;

                UpdateIcons();
            }
        }

        private void UpdateIcons()
        {
            // Old icons are destroyed first, so rebuilding after a marker change does not stack
            // duplicates.
            foreach (var s in spawnedIcons)
            {
                GameObject.Destroy(s);
            }

            icons.Clear();
            spawnedIcons.Clear();

            foreach (var location in displayedMap.locations)
            {
                // A location is shown only if it is flagged for the map and the player has entered
                // it; debug-only locations are also skipped outside debug builds.
                if (!location.showOnMap || !MapLocationEntryManager.Instance.IsLocationEntered(location)) continue;
                if (location.showOnMapDebugOnly && !Debug.isDebugBuild) continue;

                var spawnedIcon = GameObject.Instantiate(locationPrefab);

                spawnedIcon.GetComponent<LocationUI>().Init(location, OnLocationClick);

                icons.Add(new WorldMapIcon(spawnedIcon, location.mapPosition));
                spawnedIcons.Add(spawnedIcon);
            }

            // When the displayed map names a source map, each portal in that map's discovered
            // cells whose connected location lies on the displayed map becomes an icon. The icon
            // is labelled with the cell name and uses the cell's icon, or the source map's
            // default.
            if(displayedMap.mapSettings.showConnectedLocations != null)
            {
                var sourceMap = displayedMap.mapSettings.showConnectedLocations;
                var discoveredCells = CellEntryManager.Instance.GetDiscoveredCellIdsForMap(sourceMap);

                foreach(var cellID in discoveredCells)
                {
                    CellData cell = sourceMap.GetCellByID(cellID);
                    var portals = cell.recordTable.RecordTable.GetRecords(typeof(PortalRecord));
                    foreach (var p in portals)
                    {
                        // Records that are not PortalRecord, or have no connected location, give
                        // null here and are skipped.
                        PortalLocation connectedLocation = (p as PortalRecord)?.GetConnectedLocation();
                        if (connectedLocation == null) continue;
                        if (connectedLocation.mapdata == displayedMap && !(p as PortalRecord).hideOnMap)
                        {
                            var spawnedIcon = GameObject.Instantiate(locationPrefab);

                            Sprite iconToUse = cell.cellSettings.mapIcon != null ? cell.cellSettings.mapIcon : sourceMap.mapSettings.defaultCellMapIcon;
                            spawnedIcon.GetComponent<LocationUI>().Init(cell.cellSettings.cellname, iconToUse);

                            icons.Add(new WorldMapIcon(spawnedIcon, connectedLocation.position));
                            spawnedIcons.Add(spawnedIcon);
                        }
                    }
                }
            }

            foreach (var c in CustomMapMarkerManager.instance.MapMarkers)
            {
                var spawnedIcon = GameObject.Instantiate(locationPrefab);

                spawnedIcon.GetComponent<LocationUI>().Init(c, OnCustomMapMarkerClick, customMarker);

                icons.Add(new WorldMapIcon(spawnedIcon, c.worldPosition));
                spawnedIcons.Add(spawnedIcon);
            }

            // WorldMapUI takes this list, reparents the icons and positions them from their world
            // positions.
            mapUI.SetIcons(icons);
        }

        private void OnDisable()
        {
            // The icons and the player compass are destroyed here because OnEnable creates fresh
            // ones each time.
            if(enableIcons) mapUI.onClick -= OnMapClick;
            foreach(var s in spawnedIcons)
            {
                GameObject.Destroy(s);
            }
            GameObject.Destroy(spawnedPlayerIcon);
        }

        /// <summary>
        /// A location that allows fast travel opens the fast-travel layer on it.
        /// </summary>
        private void OnLocationClick(Location location)
        {
            if (location.allowFastTravel)
            {
                GarratoGame.instance.gameUI.fastTravelLayer.Open(location);
            }
        }

        private void OnCustomMapMarkerClick(CustomMapMarkerManager.MapMarkerState marker)
        {
            if (DialogMessageUI.isOpen || ignoreInput) return;
            // Set before opening the dialog, so further marker or map clicks are ignored until a
            // dialog outcome schedules the reset.
            ignoreInput = true;

            // Confirming deletes the marker and rebuilds the icons; cancelling only schedules the
            // ignoreInput reset.
            DialogMessageUI.OpenCancelableDialogMessage("Delete Map Marker", 
                $"Do you wish to delete this marker?", 
                () => { DeleteMapMarker(marker); }, IgnoreInputFrame,
                "Delete", "Cancel");
        }

        private void DeleteMapMarker(CustomMapMarkerManager.MapMarkerState marker)
        {
             CustomMapMarkerManager.instance.DeleteMarker(marker);
            
             UpdateIcons();
             IgnoreInputFrame();
        }

        private void OnMapClick()
        {
            if (DialogMessageUI.isOpen || ignoreInput) return;

            // The screen mouse position is converted to map space and then to a world position
            // with y = 0, which becomes the new marker's position.
            Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            Vector2 mapPosition = mapUI.GetLocalMousePosition(mousePos);
            Vector3 worldPosition = mapUI.MapPositionToGlobalPosition(mapPosition);

            List<DialogMessageUI.DialogMessageObject> objects = new List<DialogMessageUI.DialogMessageObject>();
            // A single text field with a placeholder name; Validate refuses an empty name, and
            // input is capped at 20 characters.
            objects.Add(new DialogMessageUI.DialogMessageTextInputObject()
            {
                value = "Marker Name",
                Validate = s => s.Length > 0,
                characterLimit = 20
            });

            ignoreInput = true;
            DialogMessageUI.OpenCancelableDialogMessage("Create Map Marker", 
                "Name your Map Marker", objects, v => { OnCreateMarker(v, worldPosition); }, IgnoreInputFrame, 
                "Create", "Cancel");
        }

        void OnCreateMarker(List<object> values, Vector3 worldPosition)
        {
            // values[0] is the text field's result, matching the one object built in OnMapClick.
            var state = new CustomMapMarkerManager.MapMarkerState()
            {
                markerName = (string)values[0],
                worldPosition = worldPosition,
            };

            CustomMapMarkerManager.instance.AddMarker(state);

            UpdateIcons();
            IgnoreInputFrame();
        }

        void IgnoreInputFrame()
        {
            // ignoreInput is cleared in a callback passed to CoroutineManager.RunFrameCoroutine
            // rather than directly; every dialog outcome ends here.
            CoroutineManager.RunFrameCoroutine(() => { ignoreInput = false; });
        }
    }
}
