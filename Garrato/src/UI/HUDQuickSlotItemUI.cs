using Garrato.Item;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    /// <summary>
    /// Quick-bar entry for one item shortcut: icon, key number and stack count, with the slot's
    /// quick-use cooldown.
    /// </summary>
    public class HUDQuickSlotItemUI : CooldownItemSlotUI
    {
        [SerializeField]
        protected TMP_Text keyText;
        [SerializeField]
        protected TMP_Text countText;

        private QuickSlot slot;
        private int index;

        protected override float CooldownPercentage => slot?.QuickUseCooldownPercentage ?? 0f;
        protected override float Cooldown => slot?.QuickUseCooldown ?? 0f;
        protected override bool IsSelected => false;

        /// <summary>
        /// Shows shortcut index (keys 1..9 then 0) with the slot's item; an empty slot shows only
        /// its key.
        /// </summary>
        public void Init(int index, QuickSlot slot)
        {
            this.index = index;
            this.slot = slot;
            if (keyText != null) keyText.text = index.ToString();

            var item = slot?.Stack?.Item;
            if (item != null)
            {
                iconImage.enabled = true;
                SetSprite(item.itemData.icon.Get());
            }
            else
            {
                iconImage.enabled = false;
            }
            baseColor = Color.white;

            UpdateCount();
            UpdateSelected();
            Update();
        }

        /// <summary>
        /// Shows the stack count when more than one item is stacked.
        /// </summary>
        public void UpdateCount()
        {
            if (countText == null) return;
            int count = slot?.Stack != null && slot.Stack.Item != null ? slot.Stack.Count : 0;
            countText.text = count > 1 ? count.ToString() : string.Empty;
        }

        /// <summary>
        /// Lets go of the slot before the entry is rebuilt or destroyed.
        /// </summary>
        public void Cleanup()
        {
            slot = null;
        }
    }
}
