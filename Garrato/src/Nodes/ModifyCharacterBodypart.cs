/*
 * Flow node that sets a character's horn state by writing two boolean flags on the character
 * record's blackboard and then continues the flow. Because the flags live on the record, they
 * apply whether or not the character is spawned. A spawned character also gets its meshes
 * refreshed so the change shows.
 */
using ParadoxNotion;
using ParadoxNotion.Design;
using FlowCanvas;
using UnityEngine;

namespace Garrato.Nodes { 
    [Category("Character")]
    [ExecutionPriority(1)]
    public class ModifyCharacterBodypart : RaltadexFlowNode
    {
        public enum Modification 
        {
            NormalHorn,
            SingleCutHorn,
            MultiCutHorn
        }
        public CharacterGraphRef character = new CharacterGraphRef();
        public Modification modification = Modification.NormalHorn;

        FlowOutput output; 
        protected override void RegisterPorts () 
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
        }

        /// <summary>
        /// Flow continues even when no record is found.
        /// </summary>
        private void Begin (Flow f) 
        {
            ApplyMod();
            output.Call(f);
        }

        private void ApplyMod()
        {
            Garrato.RecordSystem.CharacterRecord characterRecord = character.GetRecord(this);
            if (characterRecord == null)
            {
                return;
            }
            // Each mode sets both flags, so at most one is true: NormalHorn clears both,
            // SingleCutHorn sets mod_horncut, and MultiCutHorn sets mod_horncut2.
            if (modification == Modification.NormalHorn)
            {
                characterRecord.Blackboard.SetValue<bool>("mod_horncut", false);
                characterRecord.Blackboard.SetValue<bool>("mod_horncut2", false);
            }
            if (modification == Modification.MultiCutHorn)
            {
                characterRecord.Blackboard.SetValue<bool>("mod_horncut", false);
                characterRecord.Blackboard.SetValue<bool>("mod_horncut2", true);
            }
            if (modification == Modification.SingleCutHorn)
            {
                characterRecord.Blackboard.SetValue<bool>("mod_horncut", true);
                characterRecord.Blackboard.SetValue<bool>("mod_horncut2", false);
            }


            if (characterRecord.SpawnedCharacter != null)
            {
                characterRecord.SpawnedCharacter.avatar.ScheduleRefreshSkinnedMeshes();
            }
        }
    }
}
