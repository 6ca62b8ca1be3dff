/*
 * Draws one equipped item on the HUD on top of CooldownItemSlotUI. It supplies the base class with
 * a cooldown fraction and time from the item's IEquippedHUDItem side, and always reports itself as
 * selected. Init sets the icon, color and stack count, and subscribes to the item's
 * cooldown-failure event to trigger a flash. That subscription is removed when the slot is
 * destroyed.
 */
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;

namespace Garrato.UI
{
    public class EquippedItemSlotUI : CooldownItemSlotUI
    {
        [SerializeField]
        protected TMPro.TMP_Text countText;

        EquipItem item;
        IEquippedHUDItem hudItem;

        /// <summary>
        /// Remaining time over total time, so it goes from 1 down to 0. For example, 1.5 s left of
        /// 6 s gives 0.25. A total of 0 returns 0 and avoids a float division by zero.
        /// </summary>
        protected override float CooldownPercentage
        {
            get
            {
                if (hudItem.TotalCooldownDuration != 0)
                {
                    return hudItem.CooldownRemainingDuration / hudItem.TotalCooldownDuration;
                }
                else
                {
                    return 0;
                }
            }
        }

        protected override float Cooldown => hudItem.CooldownRemainingDuration;
        protected override bool IsSelected => true;

        /// <summary>
        /// Dereferences the item as an IEquippedHUDItem. EquippedItemHUDUI only calls this after
        /// checking that the cast succeeds.
        /// </summary>
        public void Init(EquipItem item)
        {
            this.item = item;
            this.hudItem = item as IEquippedHUDItem;
            // Count comes from the item's stack in its owner's inventory; no stack or a count of 1 hides the number.
            var stack = item.inventory.OwnerChar.Inventory.GetStack(item);
            int count = stack != null ? stack.Count : 1;
            if (count == 1)
            {
                countText.enabled = false;
            }
            else
            {
                countText.text = count.ToString();
                countText.enabled = true;
            }

            iconImage.sprite = item.GetIcon();
            iconImage.color = item.GetIconColor();
            // Kept as the color to return to after a flash tint.
            baseColor = item.GetIconColor();

            this.hudItem.OnFailDueToCooldown += Flash;

            UpdateSelected();
            // Runs the per-frame update once, so the cooldown display is right before the first
            // frame.
            Update();
        }

        /// <summary>
        /// Restarts the flash from zero each time an action fails because of the cooldown.
        /// </summary>
        private void Flash()
        {
            isFlashing = true;
            flashAmount = 0;
        }

        /// <summary>
        /// Unsubscribes only if Init ran. An uninitialized slot never subscribed.
        /// </summary>
        void OnDestroy()
        {
            if (item != null)
            {
                this.hudItem.OnFailDueToCooldown -= Flash;
            }
        }
    }
}
