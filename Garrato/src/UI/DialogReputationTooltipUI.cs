/*
 * Builds a reputation tooltip for the current dialog owner once, on Awake, and keeps it next to
 * the mouse. The first row is the owner's personal relationship with the player; after it comes
 * one row for each of the owner's factions that has reputation enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class DialogReputationTooltipUI : MonoBehaviour
    {
        public GameObject reputationTooltipItem;
        public Transform listTransform;

        public Vector3 offset;
        public string baseReputationText = "Personal Relationship";
        /// <summary>
        /// {0} is replaced with the faction title.
        /// </summary>
        public string factionReputationText = "{0} Reputation";

        private void Awake()
        {
            // The cast result is dereferenced without a check, so this must only be created while
            // the dialog owner is a CharacterBase.
            var dialog = GarratoGame.instance.gameUI.dialogPanel.dialogOwner as CharacterBase;

            // Add personal reputation
            var rep = dialog.Relationships.CalculateRelationship(PlayerCharacter.instance, true);
            var item = Instantiate(reputationTooltipItem, listTransform).GetComponent<DialogReputationTooltipItemUI>();
            item.Init(baseReputationText, rep);

            foreach (var faction in dialog.Relationships.Factions)
            {
                if (faction.enableReputation)
                {
                    var factionRep = faction.GetInterCharacterRelationship(PlayerCharacter.instance.Record);
                    item = Instantiate(reputationTooltipItem, listTransform).GetComponent<DialogReputationTooltipItemUI>();
                    item.Init(string.Format(factionReputationText, faction.title), factionRep);
                }
            }
        }

        private void Update()
        {
            // Follows the cursor every frame, in screen pixels plus offset.
            transform.position = Input.mousePosition + offset;
        }
    }
}
