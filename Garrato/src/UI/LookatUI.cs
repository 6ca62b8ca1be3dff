/*
 * Drives the crosshair and interaction HUD from what the player is looking at. Each frame, Update
 * passes the player's PlayerLookat to SetLookatObject, which reads the interaction data and shows
 * or hides the name, icons, prompts, item tooltip and quick-loot menu to match. When nothing is
 * targeted, SetLookatObject clears all of them instead. Update also sets a second stealth
 * crosshair while crouching. Most state is set again every frame from the current target; the list
 * of displayed icon sprites is kept between frames so icons are not recreated.
 */
using Garrato.Item;
using Garrato.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class LookatUI : MonoBehaviour
    {
        #region Variables
        [Header("Colors")]
        public Color defaultTextColor = Color.white;
        public Color illigalTextColor = Color.red;

        [Header("Crosshairs")]
        public bool enableStealthCrosshair = false;
        public Sprite crosshair_default;
        public Sprite crosshair_interact;
        public Sprite crosshair_stealth;
        public Sprite crosshair_detected;
        public Sprite crosshair_visible;

        [Header("Interaction Text")]
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI interactText;
        public TextMeshProUGUI altInteractText;

        public InputKeyDisplayUI interactKey;
        public InputKeyDisplayUI altInteractKey;

        public GameObject nameContainer;
        public GameObject iconContainer;
        public GameObject interactionContainer;
        public GameObject interactTextContainer;
        public GameObject altInteractTextContainer;

        [Header("References")]
        public TooltipUI lookatPickupUI;
        public Image crosshairImage;
        public Image additionalCrosshairImage;

        public GameObject iconPrefab;
        IInteractable currentLookat;
        /// <summary>
        /// The sprites behind the icons now in iconContainer, compared against each frame's list to
        /// decide whether to rebuild.
        /// </summary>
        List<Sprite> currentlyDisplayedSprites = new List<Sprite>();

        [Header("Quick Loot")]
        public QuickLootMenuUI quickLootMenu;
        [NonSerialized] public bool quickSlotUIIsOpen = false;

        private PlayerCharacter Player
        {
            get
            {
                return PlayerCharacter.instance;
            }
        }

        /// <summary>
        /// A target can show quick loot only if four things hold: quick loot is enabled, it has an
        /// inventory, it has at least one visible stack, and, if it supplies HideQuickLootItem,
        /// that predicate leaves at least one visible stack unhidden. For example, three visible
        /// stacks that the predicate hides give false.
        /// </summary>
        public static bool QuickLootableEnabled(IQuickLootable lootable)
        {
            if (!lootable.QuickLootEnabled)
                return false;
            if (lootable.QuickLootInventory == null)
                return false;
            if (lootable.QuickLootInventory.VisibleStackCount == 0)
                return false;
            if(lootable.HideQuickLootItem != null)
            {
                bool visibleItem = false;
                // Stops at the first stack the predicate keeps, since one shown item is enough.
                foreach (ItemStack stack in lootable.QuickLootInventory.VisibleStacks)
                {
                    if(lootable.HideQuickLootItem(stack) == false)
                    {
                        visibleItem = true;
                        break;
                    }
                }
                if (visibleItem == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the menu's own active flag, not whether its parents are active.
        /// </summary>
        public bool QuickLootVisible()
        {
            return quickLootMenu.gameObject.activeSelf;
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Starts with the default crosshair and the stealth overlay hidden, and clears the pickup
        /// tooltip's moveOnMouse flag.
        /// </summary>
        void Start()
        {
            crosshairImage.sprite = crosshair_default;
            additionalCrosshairImage.gameObject.SetActive(false);
            lookatPickupUI.moveOnMouse = false;
        }
        #endregion

        #region Update Logic
        void Update()
        {
            if (Player == null)
                return;
            SetLookatObject(Player.PlayerLookat);
            // The overlay shows only while crouching with enableStealthCrosshair on. Being seen
            // wins over being investigated: any aware enemy or any entry in characters_los gives
            // crosshair_visible. Otherwise, investigating enemies give crosshair_detected, and
            // with neither, crosshair_stealth is used.
            if (Player.IsCrouching && enableStealthCrosshair)
            {
                additionalCrosshairImage.gameObject.SetActive(true);

                if (Player.EnemyTracker.awareEnemies.Count > 0 || Player.characters_los.Count > 0)
                {
                    additionalCrosshairImage.sprite = crosshair_visible;
                }
                else if (Player.EnemyTracker.investigatingEnemies.Count > 0)
                {
                    additionalCrosshairImage.sprite = crosshair_detected;
                }
                else
                {
                    additionalCrosshairImage.sprite = crosshair_stealth;
                }
            }
            else
            {
                additionalCrosshairImage.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Switches the primary prompt text and its key display together between illigalTextColor
        /// and defaultTextColor.
        /// </summary>
        void SetInteractionIlligal(bool illigal)
        {
            if (illigal)
            {
                interactText.color = illigalTextColor;
                interactKey.SetColor(illigalTextColor);
            }
            else
            {
                interactText.color = defaultTextColor;
                interactKey.SetColor(defaultTextColor);
            }
        }

        void SetAltInteractionIlligal(bool illigal)
        {
            if (illigal)
            {
                altInteractText.color = illigalTextColor;
                altInteractKey.SetColor(illigalTextColor);
            }
            else
            {
                altInteractText.color = defaultTextColor;
                altInteractKey.SetColor(defaultTextColor);
            }
        }

        /// <summary>
        /// Shows the target's icons and rebuilds the child icons only when the sprite sequence
        /// changes. An empty or null list just hides the container and leaves the old children and
        /// the remembered list as they are.
        /// </summary>
        void SetIcons(List<Sprite> sprites)
        {
            if (sprites == null || sprites.Count == 0)
            {
                iconContainer.SetActive(false);
                return;
            }
            iconContainer.SetActive(true);

            // The comparison is element by element, so the same sprites in the same order skip the
            // rebuild even when a new list instance arrives each frame.
            if (currentlyDisplayedSprites.SequenceEqual(sprites))
                return;

            // Unity defers Destroy until the end of the frame, so childCount stays fixed in the
            // loop below and indexing by i reaches every old icon before the new ones are added.
            currentlyDisplayedSprites = sprites;
            //Get rid of old icons
            for (int i = 0; i < iconContainer.transform.childCount; ++i)
                Destroy(iconContainer.transform.GetChild(i).gameObject);

            //Add new Icons
            for (int i = 0; i < sprites.Count; ++i)
                Instantiate(iconPrefab, iconContainer.transform).GetComponent<Image>().sprite = sprites[i];
        }

        /// <summary>
        /// An empty or null value hides the container, but the text is still assigned and the
        /// crosshair still switches to crosshair_interact. Any call therefore changes the
        /// crosshair.
        /// </summary>
        void SetInteractText(string value)
        {
            if (value == "" || value == null)
                interactTextContainer.SetActive(false);
            else
                interactTextContainer.SetActive(true);

            interactText.text = value;
            crosshairImage.sprite = crosshair_interact;
        }

        void SetAltInteractText(string value)
        {
            if (value == "" || value == null)
                altInteractTextContainer.SetActive(false);
            else
                altInteractTextContainer.SetActive(true);

            altInteractText.text = value;
            crosshairImage.sprite = crosshair_interact;
        }

        void SetLookatItemTooltip(BaseItem item)
        {
            lookatPickupUI.gameObject.SetActive(true);
            lookatPickupUI.SetTooltipOwner(item);
        }

        void HideLookatItemTooltip()
        {
            lookatPickupUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// This runs every frame while the target is quick-lootable, so Init is called again each
        /// frame. When the lootable no longer qualifies, the menu is hidden if it was open.
        /// </summary>
        void EnableQuickLoot(IQuickLootable lootable)
        {
            if(QuickLootableEnabled(lootable) == false)
            {
                if (quickLootMenu.gameObject.activeSelf)
                    DisableQuickLoot();
                return;
            }
            quickLootMenu.gameObject.SetActive(true);
            quickLootMenu.Init(lootable);
        }

        void DisableQuickLoot()
        {
            quickLootMenu.gameObject.SetActive(false);
        }

        /// <summary>
        /// The target is read first, and a null target clears everything and returns before
        /// GetCurrentLookatInteractData is called. The name part and the interaction part are
        /// toggled independently, so a target can show its name with no prompts, or prompts with no
        /// name.
        /// </summary>
        void SetLookatObject(PlayerLookat playerLookAt)
        {
            IInteractable lookAt = playerLookAt.currentLookAt;
            currentLookat = lookAt;

            if (lookAt == null)
            {
                ClearLookatObject();
                return;
            }

            playerLookAt.GetCurrentLookatInteractData(out InteractionBaseData interactionBase, out InteractionData interaction, out InteractionData alternativeInteraction);

            if (interactionBase.enabled)
            {
                nameText.text = interactionBase.name;
                nameContainer.SetActive(true);
                SetIcons(interactionBase.icons);
            }
            else
            {
                nameContainer.SetActive(false);
            }

            if (interaction.enabled || alternativeInteraction.enabled)
            {
                interactionContainer.SetActive(true);

                SetInteractText(interaction.value);
                SetAltInteractText(alternativeInteraction.value);

                // Only ItemPickup targets get the item tooltip; any other target hides it.
                if (lookAt as ItemPickup != null)
                {
                    SetLookatItemTooltip((lookAt as ItemPickup).item);
                }
                else
                {
                    HideLookatItemTooltip();
                }

                SetInteractionIlligal(interaction.illegal);
                SetAltInteractionIlligal(alternativeInteraction.illegal);

                // Quick loot is decided only here, inside the interaction branch.
                if (lookAt is IQuickLootable)
                    EnableQuickLoot(lookAt as IQuickLootable);
                else
                    DisableQuickLoot();
            }
            else
            {
                // Hides the prompts and tooltip; the quick-loot menu and crosshair sprite keep
                // their previous state.
                interactionContainer.SetActive(false);
                HideLookatItemTooltip();
            }
        }

        /// <summary>
        /// Resets every part for a frame with no target, with ClearInteractionText putting back the
        /// default crosshair.
        /// </summary>
        void ClearLookatObject()
        {
            ClearInteractionText();
            HideLookatItemTooltip();
            DisableQuickLoot();

            nameContainer.SetActive(false);
        }

        /// <summary>
        /// Empties both prompt texts as well as hiding them, and restores the default crosshair,
        /// undoing what SetInteractText and SetAltInteractText changed.
        /// </summary>
        void ClearInteractionText()
        {
            interactionContainer.SetActive(false);
            interactText.text = "";
            altInteractText.text = "";
            interactTextContainer.SetActive(false);
            altInteractTextContainer.SetActive(false);
            crosshairImage.sprite = crosshair_default;
        }
        #endregion
    }

}
