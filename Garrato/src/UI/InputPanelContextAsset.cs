/*
 * Holds one InputPanelContext in an asset made from the editor menu, so several components can
 * share the same context instance.
 */
using UnityEngine;
using Garrato.Utility;
using TMPro;
using UnityEngine.UI;

namespace Garrato.UI
{
    [CreateAssetMenu(menuName = "Garrato/UI/Input Panel Context")]
    public class InputPanelContextAsset : ScriptableObject
    {
        public InputPanelContext context;
    }
}
