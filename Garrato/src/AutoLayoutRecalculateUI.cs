/*
 * Forces an immediate layout rebuild of this object's RectTransform in Awake, Start, or both, as
 * set by two flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoLayoutRecalculateUI : MonoBehaviour
{
    public bool runOnAwake;
    public bool runOnStart;

    private void Start()
    {
        if (runOnStart)
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
    /// <summary>
    /// Awake runs before Start, so with both flags set the layout is rebuilt twice.
    /// </summary>
    private void Awake()
    {
        if (runOnAwake)
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
}
