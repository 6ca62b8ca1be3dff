using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Saves physics work on ragdolls nobody sees: once none of the avatar's renderers has been
    /// visible for cullDelay seconds the ragdoll's bodies are kept asleep, and they are woken when
    /// a renderer is visible again. Kinematic state is left alone, so disabling the ragdoll is not
    /// undone.
    /// </summary>
    public class RagdollCuller : MonoBehaviour
    {
        public float cullDelay = 2f;

        private readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private readonly List<Renderer> renderers = new List<Renderer>();
        private float invisibleTime;
        private bool culled;

        private void Start()
        {
            Initiate();
        }

        /// <summary>
        /// Collects the ragdoll bodies under this object and the avatar's renderers again, e.g.
        /// after the avatar's meshes were rebuilt.
        /// </summary>
        public void Initiate()
        {
            culled = false;
            bodies.Clear();
            bodies.AddRange(GetComponentsInChildren<Rigidbody>());
            renderers.Clear();
            AvatarComponent avatar = GetComponentInParent<AvatarComponent>();
            if (avatar != null)
            {
                renderers.AddRange(avatar.GetSkinnedMeshRenderers());
            }
            else
            {
                renderers.AddRange(GetComponentsInChildren<Renderer>());
            }
            invisibleTime = 0f;
        }

        private void Update()
        {
            bool visible = false;
            foreach (Renderer renderer in renderers)
            {
                if (renderer != null && renderer.isVisible)
                {
                    visible = true;
                    break;
                }
            }

            if (visible)
            {
                invisibleTime = 0f;
                if (culled) SetCulled(false);
                return;
            }

            invisibleTime += Time.deltaTime;
            if (!culled && invisibleTime >= cullDelay) culled = true;
            // Held asleep every frame, since a collision would wake them again.
            if (culled) SetCulled(true);
        }

        private void SetCulled(bool cull)
        {
            culled = cull;
            foreach (Rigidbody body in bodies)
            {
                if (body == null || body.isKinematic) continue;
                if (cull) body.Sleep(); else body.WakeUp();
            }
        }
    }
}
