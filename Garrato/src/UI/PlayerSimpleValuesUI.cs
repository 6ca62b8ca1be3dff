/*
 * Shows the player's armor rating and the equipped weapon's basic damage, refreshing once on each
 * enable and whenever the player's OnEquip event fires.
 */
using Garrato.Item;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class PlayerSimpleValuesUI : MonoBehaviour
    {
        public TMP_Text armorText;
        public TMP_Text weaponText;

        private void OnEnable()
        {
            PlayerCharacter.instance.OnEquip += UpdateValues;
            UpdateValues(null);
        }

        private void OnDisable()
        {
            PlayerCharacter.instance.OnEquip -= UpdateValues;
        }

        /// <summary>
        /// Ignores the item argument and reads both values fresh from the player; with nothing in
        /// the weapon slot, the damage text is "0".
        /// </summary>
        void UpdateValues(Item.BaseItem _)
        {
            armorText.text = PlayerCharacter.instance.Stats.GetArmorRating().ToString();
            HandItem weaponItem = (HandItem)PlayerCharacter.instance.equippedItems.GetItem(ItemSlotType.Weapon);
            if (weaponItem != null)
            {
                weaponText.text = weaponItem.GetBasicDamageValue().ToString();
            }
            else
            {
                weaponText.text = "0";
            }
        }
    }
}
