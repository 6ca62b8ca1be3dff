/*
 * Holds serialized references for a color picker's list, slot prefab and current-color image, and
 * defines no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ColorSelectorUI : MonoBehaviour
    {
        [SerializeField]
        Transform colorList = null;
        [SerializeField]
        GameObject colorPrefab = null;
        [SerializeField]
        Image currentColor = null;
    }
}
