/*
 * UI layer for the quest screen that pauses the game while open. OnOpen only runs the base
 * behaviour, and the prefab and list references are serialized fields.
 */
using Garrato.Questing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class QuestLayerUI : LayerUI
    {
        [Header("Prefabs")]
        public GameObject questItemPrefab;
        public GameObject questObjectivePrefab;

        [Header("References")]
        public Transform questListTransform;

        public override void OnOpen()
        {
            base.OnOpen();

        }

        public override LayerUI.PauseType PausesGame() { return PauseType.Pause; }
    }

}
