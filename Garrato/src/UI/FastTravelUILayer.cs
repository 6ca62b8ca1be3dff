using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// Fast-travel menu layer that fully pauses the game and blurs the view behind it: it lists
    /// the locations the player can travel to, and the travel button travels to the chosen one.
    /// </summary>
    public class FastTravelUILayer : LayerUI
    {
        [Header("Prefabs")]

        [SerializeField] private GameObject locationPrefab;

        [Header("References")]

        [SerializeField] private PlayerWorldMapUI worldMapUI;

        [SerializeField] private Transform locationListTransform;

        [SerializeField] private Button cancelButton;
        [SerializeField] private Button travelButton;

        [SerializeField] private TMP_Text travelButtonText;

        private Location selectedLocation;

        private void Awake()
        {
            travelButton.onClick.AddListener(OnTravel);
            cancelButton.onClick.AddListener(CloseLayer);
        }

        /// <summary>
        /// Opens the layer with the location chosen; when already open only the choice changes.
        /// </summary>
        public void Open(Location location)
        {
            if (!isOpen)
            {
                OpenLayer();
            }
            SelectLocation(location);
        }

        /// <summary>
        /// Lists the entered locations of every map that allow fast travel; debug-only ones are
        /// left out outside debug builds. Nothing is chosen until a location is clicked.
        /// </summary>
        public override void OnOpen()
        {
            base.OnOpen();

            for (int i = 0; i < locationListTransform.childCount; i++)
            {
                Destroy(locationListTransform.GetChild(i).gameObject);
            }

            foreach (MapData map in WorldManager.instance.worldData.maps)
            {
                foreach (Location location in map.locations)
                {
                    if (!location.allowFastTravel || !MapLocationEntryManager.Instance.IsLocationEntered(location)) continue;
                    if (location.debugFastTravelOnly && !Debug.isDebugBuild) continue;

                    GameObject locationItem = Instantiate(locationPrefab, locationListTransform);
                    locationItem.GetComponent<LocationUI>().Init(location, SelectLocation);
                }
            }

            SelectLocation(null);
        }

        private void SelectLocation(Location location)
        {
            selectedLocation = location;
            travelButton.interactable = location != null;
            travelButtonText.text = location != null ? "Travel to " + location.locationName : "Travel";
        }

        /// <summary>
        /// Returns to the HUD before travelling, so the game runs again while the destination loads.
        /// </summary>
        private void OnTravel()
        {
            GarratoGame.instance.gameUI.OpenLayer(GarratoGame.instance.gameUI.hudLayer, true);
            PlayerCharacter.instance.FastTravel(selectedLocation.locationID);
        }

        public override PauseType PausesGame()
        {
            return PauseType.Pause;
        }

        public override bool EnableBlurEffect()
        {
            return true;
        }
    }
}
