/*
 * Replaces the list's contents with one LayerKeybindItemUI row per given keybind, in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class LayerKeybindUI : MonoBehaviour
    {
        public GameObject layerKeybindItemUIPrefab;
        public Transform listTransform;

        public void SetKeybinds(List<LayerUI.LayerKeybind> keybinds)
        {
            // Destroy is deferred to the end of the frame, so childCount does not shrink during
            // this loop and every old child is reached; the new rows are appended after them.
            for (int i = 0; i < listTransform.childCount; i++)
                Destroy(listTransform.GetChild(i).gameObject);

            foreach (var keybind in keybinds)
            {
                var item = Instantiate(layerKeybindItemUIPrefab);
                item.transform.SetParent(listTransform);
                item.GetComponent<LayerKeybindItemUI>().Init(keybind);
            }
        }
    }
}
