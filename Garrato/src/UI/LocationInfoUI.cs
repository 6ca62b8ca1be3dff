/*
 * Announces places the player enters. It listens for cell-entry and map-location-entry messages
 * and turns the ones worth showing into LocationInfoData entries in one shared queue. ApplyData
 * shows the name through contentString and toggles the discovered marker. currentLocation holds
 * the last name applied, which only the cell path uses to skip repeats.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class LocationInfoUI : QueuedUI<LocationInfoUI.LocationInfoData>, IInitializeUI
    {
        [SerializeField] private TMP_Text contentText;
        [SerializeField] private string contentString;
        [SerializeField] private Transform discoveredTransform;
        LocationInfoData currentLocation;

        void IInitializeUI.Initialize()
        {
            MessagingSystem.AddLegacyListener<MapLocationEntryManager.OnEnterMapLocationMessage>(TryQueueData);
            MessagingSystem.AddLegacyListener<CellEntryManager.OnEnterCellMessage>(TryQueueData);
        }

        void IInitializeUI.Uninitialize()
        {
            MessagingSystem.RemoveLegacyListener<MapLocationEntryManager.OnEnterMapLocationMessage>(TryQueueData);
            MessagingSystem.RemoveLegacyListener<CellEntryManager.OnEnterCellMessage>(TryQueueData);
        }

        /// <summary>
        /// A cell is skipped in three cases: its name equals the one last applied (entries still
        /// waiting in the queue are not checked), its map has displayEnteredCells off, or the cell
        /// name is empty.
        /// </summary>
        void TryQueueData(CellEntryManager.OnEnterCellMessage data)
        {
            CellData cell = WorldManager.instance.worldData.GetMapById(data.mapId).GetCellByID(data.cellId);
            if (currentLocation != null && currentLocation.locationName == cell.cellSettings.cellname)
                return;

            if (!WorldManager.instance.worldData.GetMapById(data.mapId).mapSettings.displayEnteredCells)
                return;

            if (!string.IsNullOrEmpty(cell.cellSettings.cellname))
                QueueData(new LocationInfoData() { locationName = cell.cellSettings.cellname, discovered = data.completelyNew });
        }

        /// <summary>
        /// A location is announced only on a completely new or recently new entry, and only if
        /// displayOnEnterVolume is set. The discovered marker follows completelyNew alone.
        /// </summary>
        void TryQueueData(MapLocationEntryManager.OnEnterMapLocationMessage data)
        {
            Location location = WorldManager.instance.worldData.GetMapById(data.mapId).GetLocationById(data.locationId);
            if (data.completelyNew || data.recentlyNew)
                if (location.displayOnEnterVolume)
                    QueueData(new LocationInfoData() { locationName = location.locationName, discovered = data.completelyNew });
        }

        protected override bool ApplyData(LocationInfoData data)
        {
            currentLocation = data;
            contentText.text = string.Format(contentString, data.locationName);
            discoveredTransform.gameObject.SetActive(data.discovered);
            return true;
        }

        public class LocationInfoData
        {
            public string locationName;
            public bool discovered;
        }
    }
}
