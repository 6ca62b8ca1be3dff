/*
 * Keeps the asset's input context on the input panel while this object is enabled. It sends an add
 * message on enable and a remove message on disable. Both messages carry the same asset context
 * instance, so the removal matches the earlier addition.
 */
using UnityEngine;
using Garrato.Utility;
using TMPro;

namespace Garrato.UI
{
    public class InputPanelContextOnEnable : MonoBehaviour
    {
        [SerializeField]
        private InputPanelContextAsset contextAsset;

        private void OnEnable() {
            MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                add = true,
                context = contextAsset.context
            });
        }

        private void OnDisable() {
            MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                add = false,
                context = contextAsset.context
            });
        }
    }
}
