/*
 * Displays an Inventory as a pooled list of slot objects filtered by category and sorted by a
 * column, with category and column buttons that call back into it. Init must run first: it stores
 * the inventory, builds the category buttons once, selects a category and draws the list;
 * SelectCategory and SelectColumn change the view and redraw. Every redraw returns the visible
 * slots to a pool, regenerates them through GenNew, refreshes the money, weight and title text and
 * reapplies hover. Subclasses change pricing through the virtual CalculateItemValue and drawing
 * through UpdateInventory.
 */
using System;
using System.Collections.Generic;
using Animancer;
using Garrato.Item;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Pathfinding;
using Sirenix.OdinInspector;
using TMPro;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Garrato.UI
{
    public class InventoryUI : MonoBehaviour
    {
        /// <summary>
        /// Slots drawn by the last redraw; ClearInventoryList moves them into pooledUiSlots, which
        /// holds inactive slots for reuse.
        /// </summary>
        [NonSerialized]
        public List<InventorySlotUI> visibleUISlots = new List<InventorySlotUI>();
        private List<InventorySlotUI> pooledUiSlots = new List<InventorySlotUI>();

        [Header("References")]
        public GameObject inventoryList;
        public GameObject inventorySlotPrefab;
        public TextMeshProUGUI moneyText;
        public TextMeshProUGUI weightText;

        public bool hideNonRemovableItems = false;
        public bool showItemContext = false;
        public bool isTransfer = false;

        [Header("Category")]
        public TextMeshProUGUI categoryText;
        public GameObject categoryList;
        public GameObject categoryButtonPrefab;
        public Sprite allCategoryIcon;
        /// <summary>
        /// A null entry stands for all items: it gets allCategoryIcon and sorts by
        /// allCategoryColumns.
        /// </summary>
        public List<ItemCategory> categories;
        /// <summary>
        /// Index into categories, applied on Init when resetCategory is set or no category is
        /// selected yet.
        /// </summary>
        public int defaultCategory;
        public bool resetCategory = true;

        [Header("Columns")]
        public GameObject columnList;
        public GameObject columnButtonPrefab;
        public List<ItemCategory.CategoryColumn> allCategoryColumns;

        [NonSerialized]
        public Inventory inventory;

        /// <summary>
        /// Invoked by OnItemSelect on every slot selection without a null check, so it must be
        /// assigned before any slot can be selected.
        /// </summary>
        public Action<InventorySlotUI, int, bool, bool> OnItemSelectAction;
        [NonSerialized]
        public InventorySlotUI slotHoveredOver;
        protected ItemCategory currentCategory;
        protected int currentColumn;
        protected bool currentColumnReversed;
        /// <summary>
        /// Set on the first Init; guards the one-time clearing of the slot list and creation of
        /// category buttons.
        /// </summary>
        protected bool initiated = false;
        private Func<ItemStack, bool> hideItemStackFunc;
        private List<ItemCategoryButtonUI> categoryButtons;

        /// <summary>
        /// Columns of the current category, or allCategoryColumns for the all category;
        /// currentColumn indexes into this list.
        /// </summary>
        protected List<ItemCategory.CategoryColumn> currentColumns;

        public Action<InventorySlotUI> OnSlotHoverStart;
        public Action<InventorySlotUI> OnSlotHoverStop;

        private string inventoryName;
        public virtual void Init(Inventory inventory, string inventoryName = null, Func<ItemStack, bool> hideItemFunc = null)
        {
            this.inventory = inventory;
            this.hideItemStackFunc = hideItemFunc;
            // The first call deletes children placed under the list and builds the category
            // buttons; Destroy removes the old objects at the end of the frame.
            if (!initiated)
            {
                initiated = true;
                foreach (Transform slot in inventoryList.transform)
                {
                    Destroy(slot.gameObject);
                }
                SetupCategoryButtons();
            }

            this.inventoryName = inventoryName != null ? inventoryName : "Inventory";

            // SetupCategoryButtons clears currentCategory, so the first Init always applies
            // defaultCategory; later calls keep the previous category unless resetCategory is set.
            if (resetCategory || currentCategory == null)
            {
                currentCategory = categories[defaultCategory];
            }
            UpdateCategoryButtons();
            UpdateColumnButtons();
            UpdateInventory();

            // Quick-slot changes redraw the list while a player inventory is shown; OnDisable
            // removes this handler, and each Init call adds it again.
            if (inventory.OwnerChar as PlayerCharacter != null)
            {
                (inventory.OwnerChar as PlayerCharacter).QuickSlotController.OnChange += UpdateInventory;
            }
        }

        /// <summary>
        /// Builds the hint options for an item: its own inputs when showItemContext is set, a
        /// transfer option when isTransfer is set, and a drop option when a parent
        /// PlayerInventoryAttacher allows dropping.
        /// </summary>
        public virtual InputPanelContext GetItemContext(BaseItem item)
        {
            var context = new InputPanelContext();
            var playerAttacher = GetComponentInParent<PlayerInventoryAttacher>();
            if (showItemContext)
            {
                context.options.AddRange(item.GetInputs());
            }

            if (isTransfer)
            {
                var isPlayer = inventory.OwnerChar == PlayerCharacter.instance;
                context.options.Add(new InputPanelContext.InputPanelOption()
                {
                    keyId = "mousePrimary",
                    text = isPlayer ? "Transfer Item" : "Take Item"
                });
            }

            if (playerAttacher != null && playerAttacher.allowDrop)
            {
                context.options.Add(new InputPanelContext.InputPanelOption()
                {
                    keyId = "dropItem",
                    text = "Drop Item"
                });
            }

            return context;
        }

        private void OnDisable()
        {
            if (inventory.OwnerChar as PlayerCharacter != null)
            {
                (inventory.OwnerChar as PlayerCharacter).QuickSlotController.OnChange -= UpdateInventory;
            }
        }

        /// <summary>
        /// Replaces any existing category buttons with one per entry in categories, in list order.
        /// </summary>
        protected void SetupCategoryButtons()
        {
            foreach (Transform slot in categoryList.transform)
            {
                Destroy(slot.gameObject);
            }

            categoryButtons = new List<ItemCategoryButtonUI>();
            foreach (var category in categories)
            {
                var categoryButton = Instantiate(categoryButtonPrefab, categoryList.transform).GetComponent<ItemCategoryButtonUI>();
                categoryButton.Initialize(this, category);
                if (category == null)
                {
                    categoryButton.SetIcon(allCategoryIcon);
                }
                categoryButtons.Add(categoryButton);
            }

            currentCategory = null;
        }

        /// <summary>
        /// The column must be one of currentColumns; otherwise IndexOf yields -1, which
        /// UpdateInventory then uses as a list index.
        /// </summary>
        public void SelectColumn(ItemCategory.CategoryColumn column, bool reverse)
        {
            currentColumn = currentColumns.IndexOf(column);
            currentColumnReversed = reverse;
            UpdateInventory();
        }

        public void SelectCategory(ItemCategory category)
        {
            // The column resets to the first one of the new category, so every category needs at
            // least one column; the reverse flag is kept.
            currentColumn = 0;
            currentCategory = category;
            UpdateCategoryButtons();
            UpdateColumnButtons();
            UpdateInventory();
        }

        protected virtual void UpdateCategoryButtons()
        {
            foreach (var categoryButton in categoryButtons)
            {
                categoryButton.UpdateSelected((currentCategory == categoryButton.Category));
            }
        }

        protected void UpdateColumnButtons()
        {
            // Destroy old
            foreach (Transform column in columnList.transform)
            {
                Destroy(column.gameObject);
            }

            if (currentCategory == null)
            {
                currentColumns = allCategoryColumns;
            }
            else
            {
                currentColumns = currentCategory.columns;
            }
            // Generate new
            foreach (var column in currentColumns)
            {
                // Fields are assigned right after Instantiate, before the button's Start runs and
                // reads them.
                var columnButton = Instantiate(columnButtonPrefab, columnList.transform).GetComponent<ItemColumnButtonUI>();
                columnButton.inventory = this;
                columnButton.column = column;
            }
        }

        public virtual void UpdateInventory()
        {
            ClearInventoryList();
            // Always sorts ascending here; InventoryTradeUI passes currentColumnReversed instead.
            inventory.Sort(currentColumns[currentColumn], false);
            foreach (var stack in inventory.GetStacksInCategory(currentCategory))
            {
                // A stack is drawn if it may be removed or hideNonRemovableItems is off, and
                // hideItemStackFunc, when set, does not reject it.
                if (stack.Item.AllowRemoval() || !hideNonRemovableItems)
                {
                    if (hideItemStackFunc == null || !hideItemStackFunc(stack))
                    {
                        GenNew(stack, inventoryList.transform);
                    }
                }
            }

            if (moneyText != null)
            {
                if (inventory.OwnerChar != null)
                {
                    moneyText.text = inventory.OwnerChar.Money.ToString();
                }
                else
                {
                    moneyText.text = "";
                }
            }
            if (weightText != null)
            {
                if (inventory.OwnerChar != null)
                {
                    weightText.text = inventory.inventoryWeight + "/" +
                                      inventory.OwnerChar.Stats.GetMaxCarryWeight();
                }
                else
                {
                    weightText.text = "";
                }
            }
            if (categoryText != null)
            {
                if (currentCategory == null)
                {
                    // The all category shows the name passed to Init, which defaults to
                    // "Inventory".
                    categoryText.text = inventoryName;
                }
                else
                {
                    categoryText.text = currentCategory.categoryName;
                }
            }

            // Runs after the slots are regenerated, so a slot now under the hit point picks up the
            // hover state.
            UpdateHoverState();
        }

        private void UpdateHoverState()
        {
            // Forces layout so the new slots have their final rectangles before the raycast tests
            // them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            var raycaster = FindObjectOfType<GraphicRaycaster>();

            var pointerEventData = new PointerEventData(FindObjectOfType<EventSystem>());
            List<RaycastResult> results = new List<RaycastResult>();
            raycaster.Raycast(pointerEventData, results);

            foreach (var result in results)
            {
                var slotUi = result.gameObject.GetComponent<InventorySlotUI>();
                if (slotUi != null)
                {
                    // Every InventorySlotUI hit receives a synthetic pointer enter with no event
                    // data.
                    slotUi.OnPointerEnter(null);
                    continue;
                }
            }
        }

        /// <summary>
        /// Hides any open tooltip and returns every visible slot to the pool rather than destroying
        /// it.
        /// </summary>
        public virtual void ClearInventoryList()
        {
            ItemTooltipInstanceUI.HideTooltip();
            foreach (var slotUI in visibleUISlots)
            {
                DisposeOfPrefab(slotUI);
            }

            visibleUISlots = new List<InventorySlotUI>();
        }

        /// <summary>
        /// Drops the item of the hovered slot; only a PlayerCharacter owner drops, and the list is
        /// redrawn once the drop callback fires.
        /// </summary>
        public void DropSelected()
        {
            if (slotHoveredOver != null)
            {
                var playerChar = inventory.OwnerChar as PlayerCharacter;
                if (playerChar != null)
                {
                    playerChar.DropItem(slotHoveredOver.item, () =>
                    {
                        UpdateInventory();
                    });
                }
            }
        }

        /// <summary>
        /// Reuses the oldest pooled slot when one exists, moving it under the requested parent and
        /// to the end so slots appear in generation order; otherwise instantiates a new one. Either
        /// way the slot comes back inactive, and GenNew activates it after Init.
        /// </summary>
        private InventorySlotUI GetSlotPrefab(Transform parent)
        {
            if (pooledUiSlots.Count > 0)
            {
                var reUsedSlot = pooledUiSlots[0];
                pooledUiSlots.RemoveAt(0);
                if (reUsedSlot.transform.parent != parent)
                {
                    reUsedSlot.transform.SetParent(parent);
                }
                reUsedSlot.transform.SetAsLastSibling();
                return reUsedSlot;
            }
            else
            {
                var slotUi = Instantiate(inventorySlotPrefab, parent).GetComponent<InventorySlotUI>();
                slotUi.gameObject.SetActive(false);
                return slotUi;
            }
        }

        private void DisposeOfPrefab(InventorySlotUI slotUI)
        {
            slotUI.gameObject.SetActive(false);
            pooledUiSlots.Add(slotUI);
        }

        /// <summary>
        /// Skips items not visible in the GUI. fakeCount -1 keeps the stack's own count, and other
        /// values go to the slot as a count override. The value comes from the virtual
        /// CalculateItemValue, and the hover getter and setter let all slots share slotHoveredOver.
        /// </summary>
        public void GenNew(ItemStack stack, Transform parent, int fakeCount = -1)
        {
            if (!stack.Item.IsVisibleInGUI())
            {
                return;
            }
            var slot = GetSlotPrefab(parent);
            slot.Init(this, stack, currentColumns, true, fakeCount, CalculateItemValue(stack));
            slot.SetActions(OnSlotHoverStartInternal, OnSlotHoverStopInternal, () => slotHoveredOver, hoveredSlot => { slotHoveredOver = hoveredSlot; }, OnItemSelect);
            visibleUISlots.Add(slot);
            slot.gameObject.SetActive(true);
        }

        private void OnSlotHoverStartInternal(InventorySlotUI slot)
        {
            OnSlotHoverStart?.Invoke(slot);
        }

        private void OnSlotHoverStopInternal(InventorySlotUI slot)
        {
            OnSlotHoverStop?.Invoke(slot);
        }

        /// <summary>
        /// Forwards the selection, then redraws so changes the handler makes to the inventory show
        /// at once.
        /// </summary>
        public void OnItemSelect(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
        {
            OnItemSelectAction.Invoke(slotUI, mouse, selected, shift);
            UpdateInventory();
        }

        /// <summary>
        /// Price data for a slot; the base overloads fill only value, leaving multiplier at 0 and
        /// positive false.
        /// </summary>
        public struct ItemValue
        {
            public int value;
            public float multiplier;
            public bool positive;
        }

        public virtual ItemValue CalculateItemValue(ItemStack stack)
        {
            return new ItemValue()
            {
                value = stack.Item.GetFullItemMoneyValue()
            };
        }

        public virtual ItemValue CalculateItemValue(BaseItem item)
        {
            return new ItemValue()
            {
                value = item.GetFullItemMoneyValue()
            };
        }

        /// <summary>
        /// Calls onSuccessCount with 1 when totalCount is at or below itemTransferAskCount; above
        /// it, asks for a count with an integer slider from 1 to totalCount that starts at the full
        /// count. With a threshold of 5, a stack of 3 moves one item and a stack of 10 opens the
        /// dialog.
        /// </summary>
        public static void TryAskTransferCount(int totalCount, Action<int> onSuccessCount)
        {
            if (totalCount > RPGBalance.Instance.itemTransferAskCount)
            {
                var values = new List<DialogMessageUI.DialogMessageObject>()
                {
                    new DialogMessageUI.DialogMessageSliderObject()
                    {
                        min = 1, 
                        max = totalCount, 
                        isInt = true, 
                        value = totalCount
                    }
                };
                DialogMessageUI.OpenCancelableDialogMessage("Item Count", "Enter Item Count", values, (results) =>
                {
                    // The slider result is cast to float and rounded to an int before being passed
                    // on.
                    onSuccessCount.Invoke(Mathf.RoundToInt((float) results[0]));
                });
            }
            else
            {
                onSuccessCount.Invoke(1);
            }
        }
    }
}
