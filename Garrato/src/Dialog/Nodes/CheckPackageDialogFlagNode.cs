/*
 * Dialog flow node whose Passes output tells whether the selected character's current AI idle
 * package carries the chosen dialog flag, optionally inverted.
 */
using Garrato.AI;
using Garrato.Dialog;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.StateMachines;
using ParadoxNotion.Design;
using UnityEngine;
using Garrato.Nodes;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog")]
    [ContextDefinedOutputs(typeof(bool))]
    [ExecutionPriority(1)]
    public class CheckPackageDialogFlagNode : DialogFlowNode
    {
        /// <summary>
        /// Defaults to the dialog NPC.
        /// </summary>
        public CharacterGraphRef character = new CharacterGraphRef(GlobalCharacterSelection.DialogNPC);

        public AIPackageAsset.NPCDialogFlag currentPackageIsFlag = AIPackageAsset.NPCDialogFlag.None;

        public bool invert = false;

        public override string name => string.Format("Check Dialog Flag {0} {1}, {2}", invert ? "NOT" : "", currentPackageIsFlag, character.GetName(this));

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");

            AddValueOutput("Passes", () => PassesCheck());
        }

        private bool PassesCheck()
        {
            NonPlayerCharacter npc = character.GetCharacter(this) as NonPlayerCharacter;

            if (npc?.aiController.IdleStack.currentPackage == null)
                return invert;

            // f is true when the match equals invert, so the result is match XOR invert: a match
            // with invert off gives true. A missing NPC or package gives invert itself.
            bool f = (npc.aiController.IdleStack.currentPackage.dialogFlag == currentPackageIsFlag) == invert;
            return !f;
        }
    }
}
