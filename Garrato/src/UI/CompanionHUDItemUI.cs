/*
 * Drives one companion entry on the HUD. Initialize binds a health bar, a despawn-timer bar, the
 * status effect list and the name and level text to an NPC. Update refreshes the bars and the
 * remaining-time label each frame. Initialize must run before the first Update, because Update
 * uses healthBar and npc, which only Initialize sets.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class CompanionHUDItemUI : MonoBehaviour
    {
        [Header("References")]
        public TextMeshProUGUI healthbarName;
        public TextMeshProUGUI healthbarLevel;
        public TextMeshProUGUI despawnTime;
        public AttributeBar timerBar;
        public AttributeBarData timerBarData;

        public AttributeBarData healthBarData;

        [Header("Status Effect")]
        public StatusEffectListUI statusEffectUI;

        HealthBar healthBar;
        NonPlayerCharacter npc;
        public void Initialize(NonPlayerCharacter target)
        {
            npc = target;
            // The timer bar is built from the kill timer's stat value, and Update refreshes it
            // only while its character is set.
            timerBar = new AttributeBar(timerBarData, target.KillTimerController.StatValue);
            timerBar.character = target;

            statusEffectUI.SetCharacter(target);

            healthBar = new HealthBar(healthBarData);
            healthBar.showIfNotFull = false;
            healthBar.ShowContainer();
            healthBar.Target = target;

            var data = target.GetHealthbarData();
            var name = data.name;
            var level = data.level;

            healthbarName.gameObject.SetActive(true);
            healthbarLevel.gameObject.SetActive(true);


            if (name != null)
            {
                healthbarName.text = name;
            }
            else
            {
                healthbarName.text = "";
            }

            if (level != -1)
            {
                // Example: level 7 gives "LVL 7| ", while -1 means no level and leaves the text
                // empty.
                healthbarLevel.text = "LVL " + level + "| ";
            }
            else
            {
                healthbarLevel.text = "";
            }

        }

        void Update()
        {
            if (healthBar.Target != null && healthBar.Target.GetHealthbarData() != null && healthBar.Target.GetHealthbarData().health > 0)
            {
                healthBar.UpdateValue();
            }

            if (timerBar.character != null)
            {
                timerBar.UpdateValue();
            }

            var time = npc.KillTimerController.RemainingTime;
            // -1 hides the label and any positive time shows it; other values leave its visibility
            // as it was.
            if(despawnTime.gameObject.activeSelf && time == -1)
            {
                despawnTime.gameObject.SetActive(false);
            }
            else if(!despawnTime.gameObject.activeSelf && time > 0)
            {
                despawnTime.gameObject.SetActive(true);
            }

            if(time > 0)
            {
                // Example: 12.3 seconds left of 30 shows "13/30", because the remaining time
                // rounds up.
                despawnTime.text = Mathf.CeilToInt(time).ToString() + "/" + Mathf.RoundToInt(npc.KillTimerController.TotalTime).ToString();
            }
        }
    }
}
