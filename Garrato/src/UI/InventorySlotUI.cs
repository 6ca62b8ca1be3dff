/*
 * Shows one inventory entry: its icon, the equipped and favorite markers, a row of column values,
 * and button colors for the disabled, selected or unselected state. Init fills the slot from an
 * ItemStack, optionally with a replacement count and value, and reuses column widgets through a
 * pool. Pointer events go to callbacks installed by SetActions; a delegate getter and setter share
 * the hovered-slot reference, which is kept by whoever supplies them. Hovering also swaps the
 * background sprite, shows the item's info and sends the item's input context to the input panel.
 * Null callbacks are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrato.UI
{

    public class InventorySlotUI : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set only by Init and not serialized, so a slot has no stack or item until Init runs.
        /// </summary>
        [System.NonSerialized]
        public ItemStack stack;
        [System.NonSerialized]
        public BaseItem item;
        [Header("References")]
        public UnityEngine.UI.Image iconImage;
        public UnityEngine.UI.Image equippedImage;
        public UnityEngine.UI.Button button;
        public GameObject columnList;
        public UnityEngine.GameObject columnTextPrefab;
        [System.NonSerialized]
        public bool selected = false;
        public GameObject favoriteIcon;
        public Sprite hoveredSprite;
        public UnityEngine.UI.Image backgroundImage;

        [Header("Selected Color")]
        public UnityEngine.UI.ColorBlock selectedColors;

        [Header("UnSelected Color")]
        public UnityEngine.UI.ColorBlock unSelectedColors;

        [Header("Disabled Color")]
        public UnityEngine.UI.ColorBlock disabledColors;

        // Column related
        private List<ItemCategory.CategoryColumn> currentColumns;

        /// <summary>
        /// Used by every column's GetValue. itemCount is either the replacement count from Init or
        /// the stack's count, and fakeItemValue is passed through unchanged.
        /// </summary>
        private int itemCount;
        private InventoryUI.ItemValue? fakeItemValue = null;

        public int index;

        private UnityEngine.Sprite defaultImage;

        private System.Action<InventorySlotUI> OnHoverStart;

        private System.Action<InventorySlotUI> OnHoverStop;

        private System.Action<InventorySlotUI, int, bool, bool> OnItemSelect;

        /// <summary>
        /// The getter and setter let every slot that receives the same delegates see and change one
        /// shared hovered slot.
        /// </summary>
        private System.Action<InventorySlotUI> SetHoveredOverSlot;
        private System.Func<InventorySlotUI> GetHoveredOverSlot;

        private bool enableInteraction;
        private InventoryUI inventoryUI;
        private GameGUIManager gameGUI;

        public InventoryUI InventoryUI => inventoryUI;

        private List<ItemCategory.CategoryColumn> columns;
        private InputPanelContext currentContext;

        public void SetActions(System.Action<InventorySlotUI> OnHoverStart, System.Action<InventorySlotUI> OnHoverStop, System.Func<InventorySlotUI> GetHoveredOverSlot, System.Action<InventorySlotUI> SetHoveredOverSlot,
            System.Action<InventorySlotUI, int, bool, bool> OnItemSelect)
        {
            this.OnHoverStart = OnHoverStart;
            this.OnHoverStop = OnHoverStop;
            this.OnItemSelect = OnItemSelect;
            this.GetHoveredOverSlot = GetHoveredOverSlot;
            this.SetHoveredOverSlot = SetHoveredOverSlot;
        }

        /// <summary>
        /// A fakeCount of -1 means the stack's own count is used; any other value, 0 included,
        /// replaces it. For example, fakeCount 3 on a stack of 10 shows 3.
        /// </summary>
        public void Init(InventoryUI inventoryUI, ItemStack stack, List<ItemCategory.CategoryColumn> columns, bool enableInteraction, int fakeCount = -1, InventoryUI.ItemValue? fakeValue = null)
        {
            this.inventoryUI = inventoryUI;
            this.stack = stack;

            item = stack.Item;

            this.enableInteraction = enableInteraction;

            this.columns = columns;

            if (fakeCount != -1)
                itemCount = fakeCount;
            else
                itemCount = stack.Count;

            this.fakeItemValue = fakeValue;

            // This relies on the current Sheathed equipment as the way to track the item.
            selected = item.IsSelected();

            // Don't remove this!!
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            // Disabled colors win whenever interaction is off, whatever the selection; otherwise
            // the selection state picks the colors.
            if (!enableInteraction)
            {
                button.colors = disabledColors;
            }
            else
            {
                if (selected)
                {
                    button.colors = selectedColors;
                }
                else
                {
                    button.colors = unSelectedColors;
                }
            }

            equippedImage.enabled = selected;

            iconImage.sprite = stack.Item.GetIcon();
            iconImage.color = stack.Item.GetIconColor();

            // The icon image is hidden when the item returns no sprite.
            iconImage.enabled = iconImage.sprite != null;


            // UI Elements related to Item Information.
            UpdateColumns(columns);

            if (favoriteIcon != null)
            {
                // Only an inventory owned by a PlayerCharacter can show the favorite marker; any
                // other owner hides it.
                if (stack.Item.inventory.OwnerChar as PlayerCharacter != null)
                {
                    favoriteIcon.SetActive((stack.Item.inventory.OwnerChar as PlayerCharacter).QuickSlotController.ContainsFavorite(stack));
                }
                else
                {
                    favoriteIcon.SetActive(false);
                }

            }

            // The background's sprite is captured only on the first Init and restored on hover
            // leave. Later changes to backgroundImage's sprite in the editor or elsewhere do not
            // change what is restored.
            if (defaultImage == null)
            {
                defaultImage = backgroundImage.sprite;
            }
        }

        /// <summary>
        /// Widgets are never destroyed: ClearColumns deactivates them and moves them into the pool,
        /// and CreateColumn takes from the pool before instantiating.
        /// </summary>
        private List<ItemSlotColumnUI> pooledColumnTexts = new List<ItemSlotColumnUI>();
        private List<ItemSlotColumnUI> visibleColumnTexts = new List<ItemSlotColumnUI>();
        private void UpdateColumns(List<ItemCategory.CategoryColumn> columns)
        {
            // Column widgets are rebuilt when the column count changes. With the same count and
            // the same item names, values update in place. If any name differs, the widgets are
            // rebuilt.
            if (currentColumns == null || currentColumns.Count != columns.Count)
            {
                RebuildColumns(columns);
            }
            else
            {
                // Set when any column name differs at the same index, which forces a full rebuild.
                bool compare = false;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].itemName != currentColumns[i].itemName)
                    {
                        compare = true;
                        break;
                    }
                }

                if (compare == false)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // Updating in place relies on visibleColumnTexts matching currentColumns
                        // in count and order, which RebuildColumns sets up. currentColumns keeps
                        // pointing at the list from the last rebuild.
                        UpdateColumn(visibleColumnTexts[i], columns[i]);
                    }
                }
                else
                {
                    RebuildColumns(columns);
                }


            }
        }

        private void RebuildColumns(List<ItemCategory.CategoryColumn> columns)
        {
            currentColumns = columns;
            ClearColumns();
            foreach (ItemCategory.CategoryColumn column in columns)
            {
                CreateColumn(column);
            }
        }

        private void ClearColumns()
        {
            foreach (ItemSlotColumnUI visibleColumnText in visibleColumnTexts)
            {
                pooledColumnTexts.Add(visibleColumnText);
                visibleColumnText.gameObject.SetActive(false);
            }
            visibleColumnTexts = new List<ItemSlotColumnUI>();
        }

        private void CreateColumn(ItemCategory.CategoryColumn column)
        {
            ItemSlotColumnUI textUi = null;
            if (pooledColumnTexts.Count > 0)
            {
                textUi = pooledColumnTexts[0];
                textUi.gameObject.SetActive(true);
                // Moving each reused widget to the end keeps the widgets in column order. For
                // example, with two pooled widgets and three columns, the two reused ones go last
                // in turn and the new third one is appended after them.
                textUi.transform.SetAsLastSibling();
                pooledColumnTexts.RemoveAt(0);
            }
            else
            {
                textUi = Instantiate(columnTextPrefab, columnList.transform).GetComponent<ItemSlotColumnUI>();
            }


            // Values come from item, itemCount and fakeItemValue, so Init must set these before
            // calling UpdateColumns, which it does.
            textUi.Init(column, column.GetValue(item, itemCount, fakeItemValue));
            visibleColumnTexts.Add(textUi);
        }

        private void UpdateColumn(ItemSlotColumnUI slot, ItemCategory.CategoryColumn column)
        {
            slot.Init(column, column.GetValue(item, itemCount, fakeItemValue));
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A left press maps to 0 and a right press to 1; any other button is ignored.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                TaskOnClick(0);
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                TaskOnClick(1);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverEnterSlot(item);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverLeaveSlot(item);
        }
        public void OnHoverEnterSlot(BaseItem item)
        {
            ItemInfoListUI.ApplyItem(item, inventoryUI);
            // The hover-start callbacks fire only when this slot is not already the shared hovered
            // slot, so a repeated enter event does not raise them again.
            if (GetHoveredOverSlot?.Invoke() != this)
            {
                SetHoveredOverSlot?.Invoke(this);
                OnHoverStart?.Invoke(this);
            }

            backgroundImage.sprite = hoveredSprite;

            // Removing the previous context before adding the new one means this slot never leaves
            // two of its contexts on the panel.
            if (currentContext != null) {
                MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                    add = false,
                    context = currentContext
                });
            }
            currentContext = inventoryUI.GetItemContext(item);
            MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                add = true,
                context = currentContext
            });
        }

        public void OnHoverLeaveSlot(BaseItem item)
        {
            // When there is no ItemInfoListUI instance, the ?? false makes this false and the item
            // info is left as it is.
            if (ItemInfoListUI.Instance?.hideOnLeave ?? false)
                ItemInfoListUI.ClearItem(item);

            // The shared hovered state is cleared only if this slot holds it, so a late exit event
            // from another slot cannot clear it.
            if (GetHoveredOverSlot?.Invoke() == this)
            {
                OnHoverStop?.Invoke(this);
                SetHoveredOverSlot?.Invoke(null);
            }

            backgroundImage.sprite = defaultImage;

            // currentContext is kept after leaving. The next enter removes it again first, which
            // does nothing if it is already gone.
            if (currentContext != null) {
                MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                    add = false,
                    context = currentContext
                });
            }
        }

        private void TaskOnClick(int mouse)
        {
            // Only the left Shift key counts as held.
            bool shiftHeld = Input.GetKey(KeyCode.LeftShift);

            OnItemSelect?.Invoke(this, mouse, selected, shiftHeld);
        }

        private void OnEnable() {
            // Enabling removes a leftover context rather than sending it again, so a re-enabled
            // slot shows no hints until it is hovered.
            if (currentContext != null) {
                MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                    add = false,
                    context = currentContext
                });
            }
        }

        private void OnDisable() {
            // Disabling removes the context so that a hidden slot leaves no hints on the panel.
            if (currentContext != null) {
                MessagingSystem.SendLegacyMessage(new InputPanelContextMessage() { 
                    add = false,
                    context = currentContext
                });
            }
        }
    }
}
