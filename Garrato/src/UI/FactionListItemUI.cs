/*
 * Fills one row of the faction list with a faction's name, icon, reputation and bounty.
 * ShouldDisplay decides whether a row is made at all. Init then uses two helpers that each return
 * false when their part should be hidden, and hides the matching text object in that case.
 * Reputation text is colored by the sign of the value, and bounty text by whether it is zero or
 * positive.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class FactionListItemUI : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text factionNameText = default;
        
        [SerializeField]
        private TMP_Text factionRepText = default;
        
        [SerializeField]
        private TMP_Text bountyText = default;
        
        [SerializeField]
        private Image image = default;
        
        [SerializeField]
        private Color negativeTextColor = default;
        
        [SerializeField]
        private Color positiveTextColor = default;

        [SerializeField]
        private Color neutralTextColor = default;


        [System.Serializable]
        public class FactionRepText
        {
            /// <summary>
            /// Pairs a reputation value with a label. It is serializable for inspector editing.
            /// </summary>
            public float reputation;
            public string text;
        }
        
        /// <summary>
        /// A faction is listed if its reputation is enabled, or if bounties are enabled and the
        /// character's bounty with it is not zero.
        /// </summary>
        public static bool ShouldDisplay(Faction faction, CharacterBase character)
        {
            if (faction.enableReputation) return true;
            if (faction.GetBounty(character.Record) != 0 && faction.enableBounty) return true;
            return false;
        }

        public void Init(Faction faction, CharacterBase character)
        {
            factionNameText.text = faction.title;
            
            image.sprite = faction.icon;

            if (GetReputationText(faction, character, out string repText, out float repValue))
            {
                factionRepText.text = repText;
                factionRepText.gameObject.SetActive(true);
                // Zero reputation, including an unknown relationship treated as 0, uses the
                // neutral color.
                if (repValue == 0 )
                {
                    factionRepText.color = neutralTextColor;
                }
                else if (repValue > 0)
                {
                    factionRepText.color = positiveTextColor;
                }
                else if (repValue < 0)
                {
                    factionRepText.color = negativeTextColor;
                }
            }
            else
            {
                factionRepText.gameObject.SetActive(false);
            }
            
            if (GetBounty(faction, character, out string bountyString, out float bountyValue))
            {
                bountyText.text = bountyString;
                bountyText.gameObject.SetActive(true);
                if (bountyValue == 0)
                {
                    bountyText.color = neutralTextColor;
                    return;
                }
                // A positive bounty uses the negative color.
                if (bountyValue > 0)
                {
                    bountyText.color = negativeTextColor;
                    return;
                }
            }
            else
            {
                bountyText.gameObject.SetActive(false);
            }
        }

        private bool GetBounty(Faction faction, CharacterBase character, out string bountyString, out float bountyValue)
        {
            // Reads the bounty from the character's record. For example, 250 gives "Bounty: 250
            // Gold".
            int bounty = faction.GetBounty(character.Record);

            if (bounty == 0 || !faction.enableBounty)
            {
                bountyString = null;
                bountyValue = 0;
                return false;
            }

            bountyString = "Bounty: " + bounty + " Gold";
            bountyValue = bounty;
            return true;
        }
        
        private bool GetReputationText(Faction faction, CharacterBase character, out string repString, out float value)
        {
            if (!faction.enableReputation)
            {
                repString = null;
                value = 0;
                return false;
            }

            // A missing relationship counts as 0 and is formatted by the faction's shared
            // reputation-string helper.
            float? factionRep = faction.GetRelationship(character.Record);
            float factionRepReal = factionRep.HasValue ? factionRep.Value : 0;
            repString = Faction.GetFactionReputationString(factionRepReal);
            value = factionRepReal;
            return true;
        }
    }
}
