/*
 * Adds the asset's input context when the pointer enters this element and removes it when the
 * pointer is pressed on it. Only entering and pressing are handled; moving the pointer away sends
 * nothing, so the context stays on the panel until a press or another remove message.
 */
using UnityEngine;
using Garrato.Utility;
using TMPro;
using UnityEngine.EventSystems;

namespace Garrato.UI
{
    public class InputPanelContextOnHover : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
    {
        [SerializeField] private InputPanelContextAsset contextAsset;

        public void OnPointerEnter(PointerEventData ped) {
            MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                add = true,
                context = contextAsset.context
            });
        }

        public void OnPointerDown(PointerEventData ped) {
            MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                add = false,
                context = contextAsset.context
            });
        }
    }
}
