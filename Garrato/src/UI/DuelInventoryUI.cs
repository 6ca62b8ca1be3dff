/*
 * Shows two inventory panels side by side, one for the player and one for an external inventory.
 * It routes slot presses on either side to caller-supplied handlers. Open takes an optional
 * actions bundle: every callback and the item filter come from it, and any missing one stays null.
 * The layer opens through the manager. Take-all moves removable items from the external side to
 * the player and then closes. Closing empties both panels and runs the caller's onClose.
 */
using Garrato.Item;
using Garrato.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class DuelInventoryUI : LayerUI
    {
        #region Variables
        [Header("References")]
        public InventoryUI playerInventoryUI;
        public InventoryUI externalInventoryUI;

        /// <summary>
        /// Handlers receive the slot, mouse button, selected flag and shift flag, plus a
        /// continuation that refreshes both panels.
        /// </summary>
        public Action<InventorySlotUI, int, bool, bool, Action> PlayerSelectAction;
        public Action<InventorySlotUI, int, bool, bool, Action> ExternalSelectAction;
        public Action<List<BaseItem>> OnTakeAll;
        Action onClose;
        Func<ItemStack, bool> hideItemFunc;

        /// <summary>
        /// When false, the interact key does nothing in Update.
        /// </summary>
        public bool allowTakeAll = true;

        public new GameGUIManager Manager => (GameGUIManager)base.Manager;

        #endregion

        #region Open/Close
        public void Open(Inventory playerInv, Inventory externalInv, string inventoryName = null, DuelInventoryUIActions actions = null, bool allowTakeAll = true)
        {
            // Callbacks are reset on every Open, so handlers from a previous use of this layer do
            // not carry over. A null actions bundle leaves them all null.
            this.PlayerSelectAction = actions?.onPlayerSelect;
            this.ExternalSelectAction = actions?.onExternalSelect;
            this.allowTakeAll = allowTakeAll;

            hideItemFunc = actions?.hideItem;
            this.OnTakeAll = actions?.onTakeAll;
            this.onClose = actions?.onClose;

            // The same hide filter applies to both panels. Only the external panel gets a title.
            playerInventoryUI.Init(playerInv, null, hideItemFunc);
            externalInventoryUI.Init(externalInv, inventoryName, hideItemFunc);

            playerInventoryUI.OnItemSelectAction = OnPlayerInventoryPress;
            externalInventoryUI.OnItemSelectAction = OnExternalInventoryPress;

            Manager.OpenLayer(this);
        }
        void Update()
        {
            // The interact key is checked every frame while the component runs.
            if (allowTakeAll && InputManager.GetKeyDown("interact")) TakeAll("interact");
        }

        public override void OpenLayer()
        {
            // Plain OpenLayer is refused with an error, because the panels and callbacks are only
            // set up by Open.
            Debug.LogError("Open Duel Inventory using Open(Inventory playerInv, Inventory externalInv)");
        }

        public override void OnClose(bool hidden)
        {
            base.OnClose(hidden);
            playerInventoryUI.ClearInventoryList();
            externalInventoryUI.ClearInventoryList();
            onClose?.Invoke();
        }

        #endregion

        public void TakeAll(string buttonName)
        {
            // An input button already consumed this frame is ignored, and this call then consumes
            // it. One press therefore triggers at most one take-all.
            if (InputManager.IsInputButtonUsed(buttonName)) return;
            InputManager.UseInputButton(buttonName);

            List<BaseItem> takenItems = new List<BaseItem>();

            //Move from external inventory to player inventory
            foreach (var item in externalInventoryUI.inventory.Items)
            {
                // Items whose AllowRemoval returns false stay in the external inventory and are
                // not reported in the taken list.
                if (!item.AllowRemoval()) continue;
                takenItems.Add(item);
                externalInventoryUI.inventory.RemoveItem(item, 1, false);
                playerInventoryUI.inventory.AddItem(item, false);
            }
            // update UI
            UpdateInventories();

            // The caller receives only the items actually moved, after both panels have been
            // redrawn.
            OnTakeAll?.Invoke(takenItems);

            CloseLayer();
        }
        /// <summary>
        /// Works like TakeAll in the other direction, but it does not check input, report items or
        /// close the layer.
        /// </summary>
        public void PutInAll()
        {
            //Move from player inventory to external inventory
            foreach (var item in playerInventoryUI.inventory.Items)
            {
                if (!item.AllowRemoval()) continue;
                playerInventoryUI.inventory.RemoveItem(item, 1, false);
                externalInventoryUI.inventory.AddItem(item, false);
            }
            // update UI
            playerInventoryUI.UpdateInventory();
            externalInventoryUI.UpdateInventory();
        }

        public override LayerUI.PauseType PausesGame()
        {
            return PauseType.Pause;
        }

        public void UpdateInventories()
        {
            playerInventoryUI.UpdateInventory();
            externalInventoryUI.UpdateInventory();
        }


        public void OnPlayerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            // The handler receives UpdateInventories as its continuation, so it can redraw both
            // panels after it changes either inventory.
            PlayerSelectAction.Invoke(slotUI, mouse, selected, shift, () =>
            {
                UpdateInventories();
            });
        }
        public void OnExternalInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            ExternalSelectAction.Invoke(slotUI, mouse, selected, shift, () =>
            {
                UpdateInventories();
            });
        }

        /// <summary>
        /// Optional bundle passed to Open. Each field fills the matching callback or filter on the
        /// layer.
        /// </summary>
        public class DuelInventoryUIActions
        {
            public Action<InventorySlotUI, int, bool, bool, Action> onPlayerSelect;
            public Action<InventorySlotUI, int, bool, bool, Action> onExternalSelect;
            public Action<List<BaseItem>> onTakeAll;
            public Action onClose;
            public Func<ItemStack, bool> hideItem;
        }

    }
}
