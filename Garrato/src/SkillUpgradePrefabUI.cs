/*
 * One row of a stat allocation screen that shows a stat's name, icon and value and reports button
 * presses to the owner as an index and +1 or -1. The owner keeps the point totals and calls
 * UpdateChanges after each change. The row then recolours its value and enables or disables its
 * buttons against the base level and limits given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Garrato;

public class SkillUpgradePrefabUI: MonoBehaviour
{
    [SerializeField]
    Button addButton;
    [SerializeField]
    Button subtractButton;
    [SerializeField]
    TextMeshProUGUI nameText;
    [SerializeField]
    TextMeshProUGUI valueText;
    [SerializeField]
    Image iconImage;
    [SerializeField]
    SimpleHoverTooltip tooltipComponent;

    CharStatValue statValue;
    bool infinitePoints;
    int maxPoints;
    int maxDelta;
    int baseLevel;
    bool allowNegative;


    public void Init(CharStatValue statValue, int index, int baseLevel, int maxPoints, int maxDelta, bool infinitePoints, bool allowNegative, System.Action<int, int> onClick)
    {
        this.statValue = statValue;
        this.baseLevel = baseLevel;
        this.infinitePoints = infinitePoints;
        this.maxPoints = maxPoints;
        this.maxDelta = maxDelta;
        this.allowNegative = allowNegative;

        StatType statType = GarratoMasterData.Instance.GetStatTypeById(statValue.id);

        nameText.text = statType.statName;
        valueText.text = baseLevel + "";

        // The captured index lets a single callback serve every row.
        addButton.onClick.AddListener(() =>
        {
            onClick(index, 1);
        });

        subtractButton.onClick.AddListener(() =>
        {
            onClick(index, -1);
        });

        iconImage.sprite = statType.icon;
        iconImage.color = statType.iconColor;

        // Before any change, subtract is offered only with infinite points and a base level above
        // 1.
        if(infinitePoints == false || baseLevel <= 1)
        {
            subtractButton.interactable = false;
        }

        tooltipComponent.SetTooltip(statType.statDescription);
    }

    public void UpdateChanges(int currentPoints, int newValue, Color modifiedColor, Color normalColor)
    {

        valueText.text = newValue + "";
        if (newValue > baseLevel)
        {
            valueText.color = modifiedColor;
        }
        else
        {
            valueText.color = normalColor;
        }

        // Subtract is allowed after raising the stat, or always with infinite points or
        // allowNegative, but never at a value of 1 or less.
        if (newValue > baseLevel || infinitePoints || allowNegative)
        {
            if(newValue > 1)
            {
                subtractButton.interactable = true;
            }
            else
            {
                subtractButton.interactable = false;
            }

        }
        else
        {
            subtractButton.interactable = false;
        }


        // Checks run in order: no points left without infinite points, then the maxPoints cap,
        // then the per-stat delta, where a maxDelta of 0 or less sets no limit. For example, base
        // 3, maxDelta 2 and value 5 disable add.
        if (currentPoints <= 0 && infinitePoints == false) { addButton.interactable = false; }
        else if (newValue >= maxPoints) { addButton.interactable = false; }
        else if (maxDelta > 0 && newValue - baseLevel >= maxDelta) { addButton.interactable = false; }
        else { addButton.interactable = true; }
    }

}
