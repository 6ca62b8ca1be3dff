/*
 * Runs a game-pausing trade screen between the player's inventory and another character's
 * inventory. Open wires both InventoryTradeUI panels and their press handlers. Slot presses then
 * queue items on one panel's tradeRemovedItems and the other panel's tradeAddedItems, and refresh
 * the cost readout. OnTradeClick asks for confirmation when the merchant's resulting gold is
 * negative, then calls CompleteTrade, which writes both balances, moves the queued items, raises
 * OnTradeItems and closes the layer. canceledOrTraded is set before the trade and cancel buttons
 * close the layer, so OnClose can report any other close as a cancel through OnComplete.
 */
using System;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class MerchantInventoryUI : LayerUI
	{
		/// <summary>
		/// The cast throws an InvalidCastException if the base manager is not a GameGUIManager.
		/// </summary>
		public new GameGUIManager Manager => (GameGUIManager)base.Manager;

		[Header("References")]
		public InventoryTradeUI playerInventoryUI;
		public InventoryTradeUI merchantInventoryUI;
		
		public Button tradeButton;

		public TMP_Text centerTradeValueText;

		[Header("Settings")]
		public Color disabledTradeButtonColor;

		public RaltadexAudioAsset onCancelSound;
		public RaltadexAudioAsset onTradeSound;

		/// <summary>
		/// Static, so all instances share one callback. Open assigns it, replacing any earlier
		/// subscriber. It is invoked with true after a completed trade and with false on cancel.
		/// </summary>
		public static event Action<bool> OnComplete;

		public Color gainMoneyColor;
		public Color loseMoneyColor;
		public Color noMoneyColor;

		private Color defaultTradeButtonColor;
		/// <summary>
		/// Set by the trade and cancel paths before they close the layer, and cleared at the end of
		/// Open.
		/// </summary>
		private bool canceledOrTraded;

		public void Open(Inventory playerInv, Inventory externalInv, Action<bool> onComplete)
		{
			playerInventoryUI.SetMerchantCharacters(externalInv.OwnerChar);
			merchantInventoryUI.SetMerchantCharacters(externalInv.OwnerChar);

			playerInventoryUI.Init(playerInv, null, null);
			merchantInventoryUI.Init(externalInv, null, null);

			playerInventoryUI.OnItemSelectAction = OnPlayerInventoryPress;
			merchantInventoryUI.OnItemSelectAction = OnMerchantInventoryPress;

			OnComplete = onComplete;

			Manager.OpenLayer(this);

			UpdateInventories();

			// Cleared after the layer opens, so from here on a close that is not a trade or cancel
			// goes through OnClose's cancel branch.
			canceledOrTraded = false;
		}

		/// <summary>
		/// Opening without inventories is not supported. This only logs an error and does not call
		/// the base opening.
		/// </summary>
		public override void OpenLayer()
		{
			Debug.LogError("Open Duel Inventory using Open(Inventory playerInv, Inventory externalInv)");
		}

		public override PauseType PausesGame()
		{
			return PauseType.Pause;
		}

		/// <summary>
		/// Clamps to zero or more. For an NPC it then writes the merchant gold directly; for anyone
		/// else it moves Money by the difference. For example, Money 50 and gold 80 calls
		/// AddMoney(30), and gold -5 becomes 0 and calls RemoveMoney(50).
		/// </summary>
		private void SetCharacterGold(CharacterBase character, int gold)
		{
			gold = Math.Max(0, gold);
			if (character is NonPlayerCharacter nonPlayerCharacter)
			{
				nonPlayerCharacter.merchantController.goldCount = gold;
			}
			else
			{
				if (gold > character.Money)
				{
					character.AddMoney(gold - character.Money);
				}
				else if (gold < character.Money)
				{
					character.RemoveMoney(character.Money - gold);
				}
			}
		}
		
		/// <summary>
		/// An NPC trades from its merchant gold rather than Money; SetCharacterGold writes back to
		/// the same place.
		/// </summary>
		private int GetCharacterGold(CharacterBase character) {
			int gold = character.Money;

			if (character is NonPlayerCharacter nonPlayerCharacter) {
				gold = nonPlayerCharacter.merchantController.goldCount;
			}

			return gold;
		}

		public void UpdateInventories()
		{
			playerInventoryUI.UpdateInventory();
			merchantInventoryUI.UpdateInventory();

			tradeButton.interactable = playerInventoryUI.GetGold() >= 0;

			// CompleteTrade stores GetGold() as each owner's new balance, so current gold minus it
			// is what that side pays out, and it is negative when that side gains.
			int playerGold = GetCharacterGold(playerInventoryUI.inventory.OwnerChar) - playerInventoryUI.GetGold();
			int merchantGold = GetCharacterGold(merchantInventoryUI.inventory.OwnerChar) - merchantInventoryUI.GetGold();

			// One transfer appears in both sides' deltas, so the difference is twice the amount
			// and is halved for display. For example, the player paying 20 and the merchant
			// gaining 20 give 20 - (-20) = 40, shown as "20 Gold >>". Odd totals round toward
			// zero: 5 shows as 2.
			int finalTradeValue = playerGold - merchantGold;

			if (finalTradeValue == 0)
			{
				centerTradeValueText.text = "No Cost";
				centerTradeValueText.color = noMoneyColor;

			}
			else if (finalTradeValue < 0)
			{
				// A negative value means the player comes out ahead, so the sign is flipped before
				// halving and the gain color is used.
				centerTradeValueText.text = "<< " + (-finalTradeValue / 2).ToString() + " Gold";
				centerTradeValueText.color = gainMoneyColor;

			}
			else
			{
				centerTradeValueText.text = (finalTradeValue / 2).ToString() + " Gold >>";
				centerTradeValueText.color = loseMoneyColor;
			}
		}

		public void OnTradeClick()
		{
			int merchantGold = merchantInventoryUI.GetGoldTrade();

			// Colors become "#RRGGBB" strings for the TextMeshPro rich-text color tags in the
			// dialog.
			string goldColor = "#" + ColorUtility.ToHtmlStringRGB(gainMoneyColor);
			string loseColor = "#" + ColorUtility.ToHtmlStringRGB(loseMoneyColor);

			// A negative merchant result means the trader cannot cover the value, so CompleteTrade
			// runs only from the dialog's Trade button. Cancel has no callback and leaves the
			// queued trade untouched.
			if (merchantInventoryUI.GetGold() < 0)
			{
				DialogMessageUI.OpenCancelableDialogMessage("Trade Deficit",
						string.Format("You are trading these items with a value of <color={0}>{1}</color>, ", goldColor, merchantGold) +
						string.Format("but this trader only has <color={0}>{1}</color>. ", loseColor, GetCharacterGold(merchantInventoryUI.inventory.OwnerChar)) +
						"Are you sure you wish to continue this trade?",
						CompleteTrade,
						null,
						"Trade",
						"Cancel",
						false);

				return;
			} 
			
			CompleteTrade();
		}

		private void CompleteTrade()
		{
			int merchantGold = merchantInventoryUI.GetGold();
			int playerGold = playerInventoryUI.GetGold();

			int merchantMoney = GetCharacterGold(merchantInventoryUI.inventory.OwnerChar);
			int playerMoney = GetCharacterGold(playerInventoryUI.inventory.OwnerChar);

			// A negative player result is taken from the merchant, and a still-negative merchant
			// result is then taken from the player. For example, merchant -30 and player 100
			// become player 70, and the merchant's -30 is clamped to 0 by SetCharacterGold.
			if (playerGold < 0)
			{
				// Trader lends the player money
				merchantGold += playerGold;
			}

			if (merchantGold < 0)
			{
				// Player lends the merchant some of their money
				playerGold += merchantGold;
			}

			SetCharacterGold(merchantInventoryUI.inventory.OwnerChar, merchantGold);
			SetCharacterGold(playerInventoryUI.inventory.OwnerChar, playerGold);

			// Removals run before additions on both sides, and each entry of a queued list is
			// removed with a count of 1.
			foreach (BaseItem item in merchantInventoryUI.tradeRemovedItems.Items)
			{
				merchantInventoryUI.inventory.RemoveItem(item, 1, true, true);
			}
			foreach (BaseItem item in playerInventoryUI.tradeRemovedItems.Items)
			{
				playerInventoryUI.inventory.RemoveItem(item, 1, true, true);
			}
			foreach (BaseItem item in merchantInventoryUI.tradeAddedItems.Items)
			{
				merchantInventoryUI.inventory.AddItem(item, true, true);
			}
			foreach (BaseItem item in playerInventoryUI.tradeAddedItems.Items)
			{
				playerInventoryUI.inventory.AddItem(item, true, true);
			}

			// Negative Money left on the merchant's owner is moved onto the player, and the
			// merchant is reset to 0. For example, Money -15 lowers the player's Money by 15.
			if (merchantInventoryUI.inventory.OwnerChar.Money < 0)
			{
				int value = Mathf.Abs(merchantInventoryUI.inventory.OwnerChar.Money);
				playerInventoryUI.inventory.OwnerChar.Money -= value;
				merchantInventoryUI.inventory.OwnerChar.Money = 0;
			}

			// Each owner gets its own added and removed lists, and both calls pass the merchant
			// character as the third argument.
			merchantInventoryUI.inventory.OwnerChar.OnTradeItems?.Invoke(merchantInventoryUI.tradeAddedItems.Items, merchantInventoryUI.tradeRemovedItems.Items, merchantInventoryUI.inventory.OwnerChar);
			playerInventoryUI.inventory.OwnerChar.OnTradeItems?.Invoke(playerInventoryUI.tradeAddedItems.Items, playerInventoryUI.tradeRemovedItems.Items, merchantInventoryUI.inventory.OwnerChar);

			// Set before CloseLayer so that OnClose skips its cancel sound and OnComplete(false).
			canceledOrTraded = true;
			
			CloseLayer();
			if (onTradeSound != null)
			{
				onTradeSound.Play(1f, MixerGroup.ui);
			}

			OnComplete?.Invoke(true);
			// Analytics records the merchant's name, plus one event per item in the player's added
			// and removed lists.
			AnalyticsUtil.SubmitDesignEvent("TradeCompleted", new string[] { merchantInventoryUI.inventory.OwnerChar.characterData.CharName });

			foreach (var item in playerInventoryUI.tradeAddedItems.Items)
			{
				AnalyticsUtil.SubmitDesignEvent("TradeAdded", new string[] { item.GetFullItemName() });
			}

			foreach (var item in playerInventoryUI.tradeRemovedItems.Items)
			{
				AnalyticsUtil.SubmitDesignEvent("TradeRemoved", new string[] { item.GetFullItemName() });
			}

		}

		public void OnCancelClick()
		{
			// Set first so that OnClose, if this close reaches it, does not report the cancel a
			// second time.
			canceledOrTraded = true;

			CloseLayer();
			if (onCancelSound != null)
			{
				onCancelSound.Play(1f, MixerGroup.ui);
			}

			OnComplete?.Invoke(false);
		}

		public override void OnClose(bool hidden)
		{
			base.OnClose(hidden);

			// Any close not preceded by trade or cancel is treated as a cancel.
			if (!canceledOrTraded)
			{
				if (onCancelSound != null)
				{
					onCancelSound.Play(1f, MixerGroup.ui);
				}

				OnComplete?.Invoke(false);
			}
		}

		public void OnPlayerInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
		{
			// The pressed slot holds either an item the player owns, which can be queued to give
			// away, or an incoming item, which can be taken back out of the trade.
			bool isInPlayerInventory = playerInventoryUI.inventory.Items.Contains(slotUI.item);

			int maxStackCount = 1;

			if (isInPlayerInventory)
			{
				// For an owned item the limit is the stack size minus the units already queued for
				// removal: a stack of 5 with 2 queued allows 3.
				maxStackCount = playerInventoryUI.inventory.GetStack(slotUI.item)?.Count ?? 0;
				maxStackCount -= playerInventoryUI.tradeRemovedItems.GetStack(slotUI.item)?.Count ?? 0;
			}
			else
			{
				// For an incoming item the limit is how many of it sit on the player's added list.
				maxStackCount = playerInventoryUI.tradeAddedItems.GetStack(slotUI.item)?.Count ?? 0;
			}

			ItemStack stack = slotUI.stack;
			BaseItem item = slotUI.item;

			// The callback receives the chosen count. The first unit uses the pressed item and the
			// remaining finalCount - 1 units use stack.Item, with both panels' lists changed by
			// the same count so they stay matched.
			InventoryUI.TryAskTransferCount(maxStackCount, (finalCount) =>
			{
				if (isInPlayerInventory)
				{
					playerInventoryUI.tradeRemovedItems.AddItem(item);
					merchantInventoryUI.tradeAddedItems.AddItem(item);
					for (int i = 0; i < finalCount - 1; i++)
					{
						playerInventoryUI.tradeRemovedItems.AddItem(stack.Item);
					}

					for (int i = 0; i < finalCount - 1; i++)
					{
						merchantInventoryUI.tradeAddedItems.AddItem(stack.Item);
					}
				}
				else
				{
					// Undo path: units come off the merchant's removed list and the player's added
					// list, mirroring how they were queued.
					merchantInventoryUI.tradeRemovedItems.RemoveItem(item);
					playerInventoryUI.tradeAddedItems.RemoveItem(item);

					for (int i = 0; i < finalCount - 1; i++)
					{
						merchantInventoryUI.tradeRemovedItems.RemoveItem(stack.Item);
					}

					for (int i = 0; i < finalCount - 1; i++)
					{
						playerInventoryUI.tradeAddedItems.RemoveItem(stack.Item);
					}
				}

				SoundManager.PlayAudio(item.itemData.pickupSounds.Get(), MixerGroup.ui);

				// Refreshes both panels, the trade button and the cost readout after each change.
				UpdateInventories();
			}
			);
		}

		/// <summary>
		/// Mirrors OnPlayerInventoryPress with the panels swapped: owned merchant items are queued
		/// toward the player, and queued player items are taken back.
		/// </summary>
		public void OnMerchantInventoryPress(InventorySlotUI slotUI, int mouse, bool selected, bool shift)
		{
			bool isInMerchantInventory = merchantInventoryUI.inventory.Items.Contains(slotUI.item);

			int maxStackCount = 1;

			if (isInMerchantInventory)
			{
				maxStackCount = merchantInventoryUI.inventory.GetStack(slotUI.item)?.Count ?? 0;
				maxStackCount -= merchantInventoryUI.tradeRemovedItems.GetStack(slotUI.item)?.Count ?? 0;
			}
			else
			{
				maxStackCount = merchantInventoryUI.tradeAddedItems.GetStack(slotUI.item)?.Count ?? 0;
			}

			BaseItem item = slotUI.item;
			ItemStack stack = slotUI.stack;

			InventoryUI.TryAskTransferCount(maxStackCount, (finalCount) =>
            {
				if (isInMerchantInventory)
				{
					merchantInventoryUI.tradeRemovedItems.AddItem(item);
					playerInventoryUI.tradeAddedItems.AddItem(item);
					for (int i = 0; i < finalCount - 1; i++)
					{
						merchantInventoryUI.tradeRemovedItems.AddItem(stack.Item);
					}	

					for (int i = 0; i < finalCount - 1; i++)
					{
						playerInventoryUI.tradeAddedItems.AddItem(stack.Item);
					}
					
				}
				else
				{
					playerInventoryUI.tradeRemovedItems.RemoveItem(item);
					merchantInventoryUI.tradeAddedItems.RemoveItem(item);
					
					for (int i = 0; i < finalCount - 1; i++)
					{
						playerInventoryUI.tradeRemovedItems.RemoveItem(stack.Item);
					}

					for (int i = 0; i < finalCount - 1; i++)
					{
						merchantInventoryUI.tradeAddedItems.RemoveItem(stack.Item);
					}
				}

				SoundManager.PlayAudio(item.itemData.pickupSounds.Get(), MixerGroup.ui);

				UpdateInventories();
            }
			);
		}

		public override KeyboundLayerType AllowLayerSwitchKeys()
		{
			return KeyboundLayerType.AllowNone;
		}
	}

}
