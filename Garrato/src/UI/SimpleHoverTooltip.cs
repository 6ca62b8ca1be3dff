using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a one-line tooltip next to the mouse while the pointer is over this object. The
/// tooltip object is made from tooltipPrefab (which needs a TMP_Text) under the parent canvas
/// and removed when the pointer leaves or this component is disabled.
/// </summary>
public class SimpleHoverTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string tooltip;
    public Color color = Color.white;
    public GameObject tooltipPrefab;
    public Vector3 offset = new Vector3(16f, -16f, 0f);

    private GameObject shownTooltip;

    public void SetTooltip(string text)
    {
        tooltip = text;
        if (shownTooltip != null) ApplyText();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!enabled || string.IsNullOrEmpty(tooltip) || tooltipPrefab == null) return;
        Hide();
        Canvas canvas = GetComponentInParent<Canvas>();
        shownTooltip = Instantiate(tooltipPrefab, canvas != null ? canvas.transform : transform);
        ApplyText();
        Update();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Hide();
    }

    private void OnDisable()
    {
        Hide();
    }

    private void Update()
    {
        if (shownTooltip != null)
        {
            shownTooltip.transform.position = Input.mousePosition + offset;
        }
    }

    private void ApplyText()
    {
        TMP_Text text = shownTooltip.GetComponentInChildren<TMP_Text>();
        if (text == null) return;
        text.text = tooltip;
        text.color = color;
    }

    private void Hide()
    {
        if (shownTooltip != null) Destroy(shownTooltip);
        shownTooltip = null;
    }
}
