using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// Fast-travel menu layer that fully pauses the game and blurs the view behind it.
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
