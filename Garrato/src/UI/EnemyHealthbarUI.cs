/*
 * Shows the health bar, name, level and status effects of a focused target. SetFocusedTarget fills
 * them in. Update keeps the bar current and calls DisableFocusedTarget once the target is
 * destroyed, has no bar data or reaches zero health. DisableFocusedTarget hides every part. Start
 * builds the bar and starts hidden, so SetFocusedTarget needs Start to have run first.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class EnemyHealthbarUI: MonoBehaviour
    {

        [Header("Enemy Bar Info")]
        public TextMeshProUGUI enemyHealthbarName;
        public TextMeshProUGUI enemyHealthbarLevel;

        [Header("Bars")]
        public AttributeBarData enemyBarData;


        [Header("Status Effect")]
        public StatusEffectListUI statusEffectUI;
        public GameObject background;


        HealthBar enemyHealthBar;

        bool showingTargetHealthbar;

        /// <summary>
        /// Null whenever no bar is shown, even if the bar still holds an old target.
        /// </summary>
        public IDamagable TargetDamagable { 
            get
            {
                if (showingTargetHealthbar)
                    return enemyHealthBar?.Target;
                return null;
            }
        }

        public bool IsShowingHealthbar
        {
            get
            {
                return showingTargetHealthbar;
            }
        }

        private void Start()
        {
            enemyHealthBar = new HealthBar(enemyBarData);
            enemyHealthBar.showIfNotFull = false;
            DisableFocusedTarget();
            if(statusEffectUI != null)
            statusEffectUI.SetCharacter(null);
        }

        private void Update()
        {
            if (showingTargetHealthbar)
            {
                // Casting to MonoBehaviour makes the comparison use Unity's null check, which also
                // treats destroyed objects as null.
                if(enemyHealthBar.Target as MonoBehaviour != null && enemyHealthBar.Target.GetHealthbarData() != null && enemyHealthBar.Target.GetHealthbarData().health > 0)
                {
                    enemyHealthBar.UpdateValue();
                    return;
                }
                DisableFocusedTarget();
            }

        }

        public void SetFocusedTarget(IDamagable target)
        {
            var barData = target.GetHealthbarData();
            // Returns without any change, so a target that should not display leaves the current
            // target on screen; target must not be null.
            if (!barData.display)
                return;

            showingTargetHealthbar = true;

            enemyHealthBar.ShowContainer();

            

            enemyHealthBar.Target = target;

            
            var name = barData.name;
            var level = barData.level;

            enemyHealthbarName.gameObject.SetActive(true);
            enemyHealthbarLevel.gameObject.SetActive(true);
            background.gameObject.SetActive(true);

            if (name != null)
            {
                enemyHealthbarName.text = name;
            }
            else
            {
                enemyHealthbarName.text = "";
            }

            if (level != -1)
            {
                // Example: level 12 gives "LVL 12| ", while -1 leaves the level text empty.
                enemyHealthbarLevel.text = "LVL " + level + "| ";
            }
            else
            {
                enemyHealthbarLevel.text = "";
            }

            if (statusEffectUI != null)
                statusEffectUI.SetCharacter(target as CharacterBase);
        }

        public void DisableFocusedTarget()
        {
            showingTargetHealthbar = false;
            enemyHealthBar.HideContainer();
            enemyHealthbarName.gameObject.SetActive(false);
            enemyHealthbarLevel.gameObject.SetActive(false);
            background.gameObject.SetActive(false);

            if (statusEffectUI != null)
                statusEffectUI.SetCharacter(null);
        }
    }


}
