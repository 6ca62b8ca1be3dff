/*
 * Declares a UI layer type for the perk tree that adds nothing to LayerUI.
 */
using Garrato;
using Garrato.UI;
using Garrato.Item;
using TMPro;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Garrato.UI
{
    public class PerkTreeLayerUI : LayerUI
    {
    }
}
