/*
 * Value node that compares a character's factions with a configured list of factions, using the
 * chosen list comparison.
 */
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes { 
    [Category("Character")]
    [ExecutionPriority(1)]
    public class FactionCheck : RaltadexFlowNode
    {

        public CharacterGraphRef character = new CharacterGraphRef();
        public List<Faction> factionGroups = new List<Faction>();
        public ListCompareMethodUtility.ListCompareMethod compareMethod;

        protected override void RegisterPorts () 
        {
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        /// <summary>
        /// A missing character or an empty faction list fails; otherwise the configured list goes
        /// in first and the character's factions second, and compareMethod decides what counts as a
        /// match.
        /// </summary>
        private bool PassesCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }
            if (factionGroups == null || factionGroups.Count == 0)
            {
                return false;
            }

            List<Faction> characterFactions = target.Relationships.Factions;
            return ListCompareMethodUtility.Check(factionGroups, characterFactions, compareMethod);
        }

    }
}
