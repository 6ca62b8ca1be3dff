/*
 * Flow node that moves dialog focus onto a referenced character, routing to Too Far whenever that
 * cannot be done. Without teleport, the character must be within a fail distance of the camera.
 * With teleport, an NPC that is far away or off screen is first moved to a navigable spot near the
 * player, offset against the camera's right and forward axes. If no such spot is found, the node
 * takes Too Far.
 */
using Garrato.Nodes;
using Garrato.UI;
using Garrato.AI;
using FlowCanvas;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.Dialog.Nodes
{
    [Category("Dialog"), Name("Override Dialog Focus"), ContextDefinedInputs(typeof(Flow)), ContextDefinedOutputs(typeof(Flow)), ExecutionPriority(1)]
    public class OverrideDialogFocusNode : DialogFlowNode
    {
        public CharacterGraphRef character = new CharacterGraphRef();
        public bool teleport;
        public bool snapCamera;

        private FlowOutput output;
        private FlowOutput outputFailure;
        /// <summary>
        /// Frustum planes of the current camera, recalculated on each teleport check.
        /// </summary>
        private Plane[] planes;

        public override string SimpleLabel => character.GetName(this);

        protected override void RegisterPorts()
        {
            AddFlowInput("In", Begin);
            output = AddFlowOutput("Out");
            outputFailure = AddFlowOutput("Too Far");
        }

        private void Begin(Flow f)
        {
            CharacterBase target = character.GetCharacter(this);
            if (target == null)
            {
                outputFailure.Call(f);
                return;
            }

            float distance = Vector3.Distance(CameraManager.CurrentCamera.transform.position, target.transform.position);

            // With teleport enabled this distance limit is skipped; the measured distance is
            // reused below.
            if (!teleport && distance > RPGBalance.Instance.dialogFocusFailDistance)
            {
                // target out of range
                outputFailure.Call(f);
                return;
            }

            // Only NPCs can be moved; a non-NPC target with teleport set is focused wherever it
            // stands.
            if (teleport)
            {
                if (target is NonPlayerCharacter npc)
                {
                    // Example: with dialogFocusDistance 5 and the NPC 8 units from the camera, it
                    // is moved even if visible.
                    bool needsTeleport = distance > RPGBalance.Instance.dialogFocusDistance;

                    planes = GeometryUtility.CalculateFrustumPlanes(CameraManager.CurrentCamera);
                    // characters are in view
                    bool inView = GeometryUtility.TestPlanesAABB(planes, target.avatar.GetBounds());

                    if (needsTeleport || !inView)
                    {
                        Transform camTransform = CameraManager.CurrentCamera.transform;

                        Vector3 position = PlayerCharacter.instance.transform.position;
                        // Offset from the player: e.g. a teleport position of (2, 3) puts the spot
                        // 2 units to the camera's left and 3 units back along its view direction.
                        position += -camTransform.right * RPGBalance.Instance.dialogFocusTeleportPosition.x;
                        position += -camTransform.forward * RPGBalance.Instance.dialogFocusTeleportPosition.y;

                        if (!npc.Navigator.SamplePosition(position, RPGBalance.Instance.dialogFocusTeleportDifference, out NavigatorHit targetPositionHit))
                        {
                            outputFailure.Call(f);
                            return;
                        }

                        // The sampled point is checked again through SamplePath with a third of
                        // the tolerance, e.g. 3 becomes 1; a failure takes Too Far.
                        if(!npc.Navigator.SamplePath(targetPositionHit.position, RPGBalance.Instance.dialogFocusTeleportDifference / 3.0f, out targetPositionHit)) 
                        {
                            outputFailure.Call(f);
                            return;
                        }

                        npc.TeleportClose(targetPositionHit.position);
                    }
                }
            }

            MessagingSystem.SendLegacyMessage(new DialogFocuser.SetDialogFocusMessage
            {
                target = new DialogFocuser.DialogFocusTarget(target),
                snap = snapCamera,
            });

            output.Call(f);
        }
    }
}
