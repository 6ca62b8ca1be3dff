/*
 * Fills the player info fields each time the object is enabled: name, race name, base movement and
 * jump speed, and carry weight as current over max. Each field is optional and skipped when
 * unassigned, and nothing happens without a player instance. Values are read once per enable and
 * are not refreshed while the panel stays open.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class CharacterInfoUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text nameText;
        [SerializeField]
        private TMP_Text raceText;
        [SerializeField]
        private TMP_Text movementSpeedText;
        [SerializeField]
        private TMP_Text jumpSpeedText;
        [SerializeField]
        private TMP_Text carryWeightText;

        private void OnEnable()
        {
            PlayerCharacter player = PlayerCharacter.instance;
            if (player != null)
            {
                if (nameText != null)
                {
                    nameText.text = player.characterData.CharName;
                }

                if (raceText != null)
                {
                    raceText.text = player.characterData.Race.raceName.Get();
                }

                if (movementSpeedText != null)
                {
                    movementSpeedText.text = player.Stats.GetBaseSpeed().ToString();
                }

                if (jumpSpeedText != null)
                {
                    jumpSpeedText.text = player.Stats.GetBaseJumpSpeed().ToString();
                }

                if (carryWeightText != null)
                {
                    // An inventory weight of 12.5 with a maximum of 100 shows as "12.5 / 100".
                    carryWeightText.text = player.Inventory.inventoryWeight.ToString() + " / " + player.Stats.GetMaxCarryWeight().ToString();
                }
            }
        }
    }
}
