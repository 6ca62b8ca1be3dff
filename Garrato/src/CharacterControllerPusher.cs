using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// <para>Ment to be attached to character controller monobehaviors to <br></br>
    /// push rigidbodies with more weight then a simple shove might contain.<br></br>
    /// You can remove this if you want to use physics materials to handle collisions.</para>
    /// </summary>
    public class CharacterControllerPusher : MonoBehaviour
    {
        /// <summary>
        /// Called by unity when a collider are hit
        /// </summary>
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            //Only works for rigidbodies with colliders attached
            Rigidbody body = hit.collider.attachedRigidbody;
            // Kinematic bodies are skipped because their motion is script-driven; otherwise the
            // controller's whole velocity is added on every contact frame.
            if (body != null && !body.isKinematic)
                body.velocity += hit.controller.velocity;

        }
    }
}
