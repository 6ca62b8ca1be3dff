/*
 * Value-only node with no flow ports. Each time its output is read, it reports whether the
 * referenced character is close enough to the current camera for automatic dialog.
 */
using Garrato.Nodes;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Dialog Focus Check"), ExecutionPriority(1)]
    public class DialogFocusCheckNode : DialogFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public override string SimpleLabel => character.GetName(this);

        protected override void RegisterPorts()
        {
            AddValueOutput("Within Distance", "withinDistance", GetCheck);
        }

        /// <summary>
        /// Runs again on every read of the output port, so the result follows the current camera
        /// and character positions; a character that does not resolve gives false.
        /// </summary>
        private bool GetCheck()
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                // target not found
                return false;
            }

            float distance = Vector3.Distance(CameraManager.CurrentCamera.transform.position, target.transform.position);

            // The limit is inclusive: a distance exactly equal to autoDialogDistance still counts
            // as within range.
            if (distance > RPGBalance.Instance.autoDialogDistance)
            {
                // target out of range
                return false;
            }

            return true;
        }
    }
}
