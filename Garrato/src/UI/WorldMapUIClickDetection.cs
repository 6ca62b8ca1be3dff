/*
 * Forwards pointer-down events on its object to WorldMapUI.OnPointerDown, which starts drag and
 * click tracking.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Garrato.UI
{
    public class WorldMapUIClickDetection : MonoBehaviour, IPointerDownHandler
    {

        public WorldMapUI worldMapUI;
        public void OnPointerDown(PointerEventData ped)
        {
            worldMapUI.OnPointerDown();
        }
    }
}
