/*
 * One HUD slot for an ability shortcut, built on CooldownItemSlotUI. It takes cooldown values from
 * its slot, using 0 when there is none, and always reports itself as selected. Init sets the key
 * label, icon, color and lock state and subscribes to the controller's OnTrigger, so a trigger
 * with this slot's index starts a flash. Cleanup, also run on destroy, unsubscribes.
 */
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class HUDAbilityItemUI : CooldownItemSlotUI
    {
        [SerializeField]
        protected TMP_Text keyText;
        [SerializeField]
        protected Image lockImage;
        private CharacterAbilitySlot slot;
        private int index;

        protected override float CooldownPercentage => slot?.QuickUseCooldownPercentage ?? 0f;
        protected override float Cooldown => slot?.QuickUseCooldown ?? 0f;
        protected override bool IsSelected => true; 

        public void Init(int index, CharacterAbilitySlot slot, bool isLocked)
        {
            CharacterAbility ability = slot?.AbilityInstance;
            this.index = index;
            this.slot = slot;
            // index must be within abilityKeyMapping, and the label comes out upper-cased.
            keyText.text = CharacterAbilityController.abilityKeyMapping[index].ToUpper();
            if (ability != null)
            {
                iconImage.enabled = true;
                iconImage.sprite = ability.AbilityIcon;
                baseColor = ability.AbilityColor;
            }
            else 
            {
                iconImage.enabled = false;
                baseColor = Color.white;
            }

            lockImage.enabled = isLocked;

            // Each Init subscribes once, and HUDAbilityUI calls Cleanup before it rebuilds.
            PlayerCharacter.instance.AbilityController.OnTrigger += OnTrigger;

            UpdateSelected();
            // Calls Update once immediately so the slot is drawn before its first frame.
            Update();
        }


        public void Cleanup()
        {
            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.AbilityController.OnTrigger -= OnTrigger;
            }
        }

        private void OnTrigger(int index)
        {
            if (index == this.index)
            {
                // Restarts the flash from zero, even if one is already running.
                isFlashing = true;
                flashAmount = 0f;
            }
        }

        private void OnDestroy()
        {
            Cleanup();
        }
    }
}
