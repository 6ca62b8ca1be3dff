/*
 * Flow-graph node with a single boolean Passes output that reports whether a resolved character's
 * race groups satisfy compareMethod against the configured raceGroups. Nothing is cached: each
 * read of the output resolves the character and compares afresh.
 */
using System.Collections.Generic;
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;
using Garrato.Dialog.Nodes;

namespace Garrato.Nodes{ 
    [Category("Race Group Check")]
    [ExecutionPriority(1)]
    public class RaceCheck : RaltadexFlowNode
    {

        public CharacterGraphRef character = new CharacterGraphRef();
        public List<RaceGroup> raceGroups = new List<RaceGroup>();
        /// <summary>
        /// How the configured list and the character's list must relate is set by compareMethod and
        /// decided inside ListCompareMethodUtility.Check.
        /// </summary>
        public ListCompareMethodUtility.ListCompareMethod compareMethod;

        protected override void RegisterPorts () 
        {
            // The character reference adds its own Character input port, registered before the
            // Passes output.
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        /// <summary>
        /// Fails when no character is resolved or no race groups are set.
        /// </summary>
        private bool PassesCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                return false;
            }
            if (raceGroups == null || raceGroups.Count == 0)
            {
                return false;
            }
            // The character's race groups are compared with compareMethod against the configured
            // list.
            List<RaceGroup> characterRaceGroups = target.characterData.Race.raceGroups.Get();
            return ListCompareMethodUtility.Check(raceGroups, characterRaceGroups, compareMethod);
        }

    }
}
