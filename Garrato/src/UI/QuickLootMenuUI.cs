using System.Collections.Generic;
using Garrato.Utility;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    /// <summary>
    /// The small loot list shown while looking at a container or body: one row per visible stack of
    /// the lootable's inventory. Scrolling moves the selection and the interact key hands the
    /// selected stack to the lootable's select action (interact for a primary quick loot, the
    /// alternate interact key otherwise).
    /// </summary>
    public class QuickLootMenuUI : MonoBehaviour
    {
        public TMP_Text titleText;
        public Transform listRoot;
        public GameObject rowPrefab;
        public Color rowColor = Color.white;
        public Color selectedRowColor = Color.yellow;
        public Color illegalRowColor = Color.red;

        private IQuickLootable lootable;
        private readonly List<ItemStack> stacks = new List<ItemStack>();
        private readonly List<TMP_Text> rows = new List<TMP_Text>();
        private int selectedIndex;

        public IQuickLootable Lootable => lootable;

        public ItemStack SelectedStack => selectedIndex >= 0 && selectedIndex < stacks.Count ? stacks[selectedIndex] : null;

        public void Init(IQuickLootable lootable)
        {
            this.lootable = lootable;
            selectedIndex = 0;
            Rebuild();
        }

        /// <summary>
        /// Lists the inventory again, e.g. after an item was taken. The selection stays on the same
        /// row number where possible.
        /// </summary>
        public void Rebuild()
        {
            foreach (TMP_Text row in rows)
            {
                if (row != null) Destroy(row.gameObject);
            }
            rows.Clear();
            stacks.Clear();

            if (lootable == null) return;
            if (titleText != null) titleText.text = lootable.QuickLootInteractionText;

            if (lootable.QuickLootInventory != null)
            {
                foreach (ItemStack stack in lootable.QuickLootInventory.VisibleStacks)
                {
                    if (stack?.Item == null) continue;
                    if (lootable.HideQuickLootItem != null && lootable.HideQuickLootItem(stack)) continue;
                    stacks.Add(stack);
                }
            }

            if (rowPrefab != null)
            {
                foreach (ItemStack stack in stacks)
                {
                    GameObject rowObject = Instantiate(rowPrefab, listRoot != null ? listRoot : transform);
                    TMP_Text text = rowObject.GetComponentInChildren<TMP_Text>();
                    if (text != null)
                    {
                        string name = stack.Item.itemData.GetItemName();
                        text.text = stack.Count > 1 ? name + " (" + stack.Count + ")" : name;
                    }
                    rows.Add(text);
                }
            }

            selectedIndex = Mathf.Clamp(selectedIndex, 0, Mathf.Max(0, stacks.Count - 1));
            UpdateRowColors();
        }

        private void Update()
        {
            if (lootable == null || stacks.Count == 0) return;

            float scroll = Input.mouseScrollDelta.y;
            if (scroll != 0f)
            {
                selectedIndex = (selectedIndex + (scroll < 0f ? 1 : -1) + stacks.Count) % stacks.Count;
                UpdateRowColors();
            }

            // A primary quick loot takes with the interact key, otherwise with the alternate one.
            string takeInput = lootable.QuickLootPrimary ? "interact" : "altInteract";
            if (InputManager.GetKeyDown(takeInput) && !InputManager.IsInputButtonUsed(takeInput))
            {
                InputManager.UseInputButton(takeInput);
                OnSelectItem();
            }
        }

        /// <summary>
        /// Hands the selected stack to the lootable's select action and lists the inventory again.
        /// </summary>
        public void OnSelectItem()
        {
            ItemStack stack = SelectedStack;
            if (lootable != null && stack != null && lootable.OnItemSelectAction != null)
            {
                lootable.OnItemSelectAction(stack);
                Rebuild();
            }
        }

        private void UpdateRowColors()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i] == null) continue;
                if (i == selectedIndex) rows[i].color = selectedRowColor;
                else rows[i].color = lootable != null && lootable.QuickLootIlligal ? illegalRowColor : rowColor;
            }
        }
    }
}
