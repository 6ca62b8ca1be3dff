/*
 * Shows a queued HUD notice when the player's standing with a faction moves into a different
 * reputation category. Initialize records every faction's current relationship value twice.
 * lastReputations decides when a change is worth queuing, and lastDisplayedReputations decides
 * whether the shown notice reads as a rise or a fall. ApplyData looks up the category's blurbs and
 * colors the category name.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class FactionInfoUI : QueuedUI<Faction>, IInitializeUI
    {
        [System.Serializable]
        public class RelationshipCategory
        {
            public string relationshipString;
            [TextArea] public string upBlurb;
            [TextArea] public string downBlurb;
        }


        [SerializeField] TMP_Text factionNameText;
        [SerializeField] TMP_Text contentText;

        [SerializeField] List<RelationshipCategory> relationshipCategories;


        [SerializeField] Color upColor;
        [SerializeField] Color downColor;

        Dictionary<Faction, float> lastReputations;
        Dictionary<Faction, float> lastDisplayedReputations;

        void IInitializeUI.Initialize()
        {
            Garrato.MessagingSystem.AddListener<PlayerFactionChangedMessage>(new System.Action<Faction>(OnPlayerFactionRelationshipChange));

            //Record all current reputations
            lastReputations = new Dictionary<Faction, float>();
            foreach (var faction in BuiltLookupTable.GetAssetsOfType<Faction>())
            {
                lastReputations[faction] = faction.GetRelationship(PlayerCharacter.instance.Record);
            }

            //By default, we want to show all reputations in the UI as stagnant, so we are gonna set all reputations in the dictionary
            lastDisplayedReputations = new Dictionary<Faction, float>(lastReputations);
        }

        void IInitializeUI.Uninitialize()
        {
            Garrato.MessagingSystem.RemoveListener<PlayerFactionChangedMessage>(new System.Action<Faction>(OnPlayerFactionRelationshipChange));
        }

        void OnPlayerFactionRelationshipChange(Faction faction)
        {
            // Only factions present when Initialize ran are tracked; any other faction logs an
            // error and is ignored.
            if(!lastReputations.ContainsKey(faction))
            {
                Debug.LogError("Reputation was not recorded in Faction Info UI");
                return;
            }


            //Record the change
            var currentValue = faction.GetRelationship(PlayerCharacter.instance.Record);
            var currentreputation = Faction.GetFactionReputationString(currentValue);
            var prevreputation = Faction.GetFactionReputationString(lastReputations[faction]);

            //we only want to queue the event to show on the HUD if the change is large enough
            if(currentreputation != prevreputation)
            {
                //Update the record
                QueueData(faction);
                // The value is stored only when the category changes, so small steps are measured
                // against the last recorded value and add up until one crosses into another
                // category.
                lastReputations[faction] = currentValue;                
            }

        }

        protected override bool ApplyData(Faction data)
        {
            //Split it up into categories
            var currentValue = data.GetRelationship(PlayerCharacter.instance.Record);
            var currentreputation = Faction.GetFactionReputationString(currentValue);

            // First throws if no entry matches, so relationshipCategories needs one entry for
            // every reputation string a relationship value can produce.
            var relationship = relationshipCategories.First(d => d.relationshipString == currentreputation);

            // An unchanged value counts as a fall.
            bool up = lastDisplayedReputations[data] < currentValue;

            var color = up ? upColor : downColor;
            var blurb = up ? relationship.upBlurb : relationship.downBlurb;

            // Example: a pure green up color yields "<color=#00FF00>" around the category name.
            // Blurbs take {0} as the faction title.
            factionNameText.text = data.title + " - <color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + currentreputation + "</color>";
            contentText.text = string.Format(blurb, data.title);

            lastDisplayedReputations[data] = currentValue;
            return true;
        }


    }
}
