/*
 * Value node that tells whether a position lies inside a character's home volume, using the
 * player's position by default or the character's own.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;

using Garrato.RecordSystem;

namespace Garrato.Nodes { 
    [Category("Garrato")]
    [ExecutionPriority(1)]
    public class InHomeCheck : RaltadexFlowNode
    {

        public CharacterGraphRef character = new CharacterGraphRef();
        public bool checkIfPlayerIsInHome = true;

        protected override void RegisterPorts () 
        {
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput<bool>("Passes", ()=> { return PassesCheck(); });
        }
        /// <summary>
        /// Any missing piece fails the check: the character, its home record or, in player mode,
        /// the player.
        /// </summary>
        private bool PassesCheck()
        {
            CharacterBase target = character?.GetCharacter(this);

            if (target == null)
            {
                return false;
            }

            VolumeRecord home = target.Record.GetHomeRecordRuntime();

            if (home == null)
            {
                return false;
            }

            if (checkIfPlayerIsInHome)
            {
                if (PlayerCharacter.instance == null)
                {
                    return false;
                }

                // The home is always the target character's; checkIfPlayerIsInHome only changes
                // which position is tested.
                return home.Contains(PlayerCharacter.instance.transform.position);
            }
            else 
            {
                return home.Contains(target.transform.position);
            }

        }
    }
}
