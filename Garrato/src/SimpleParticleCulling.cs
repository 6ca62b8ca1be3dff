using UnityEngine;

namespace Garrato
{
    // Simple culling particle system
    public class SimpleParticleCulling : MonoBehaviour
    {
        public float cullingRadius = 10f;
        public Vector3 cullingOffset;

        public ParticleSystem target;

        CullingGroup m_CullingGroup;
        Renderer[] m_ParticleRenderers;

        void OnEnable()
        {

            // Setup is lazy: the target, renderers and culling group are gathered once and reused
            // on later enables.
            if(target == null)
            {
                target = GetComponent<ParticleSystem>();
            }

            if (m_ParticleRenderers == null)
            {
                m_ParticleRenderers = target.GetComponentsInChildren<Renderer>();
            }

            if (m_CullingGroup == null)
            {
                // Pauses the particle system and hides its renderers while a sphere around this
                // object is outside the camera's view, and resumes them when it comes back.
                m_CullingGroup = new CullingGroup();
                // Sets the reference camera to find the distance for LOD calculation. Without a reference camera, distance calculations are disabled
                m_CullingGroup.targetCamera = Camera.main;
                // The sphere centre is captured once, at first enable, from the transform position
                // plus cullingOffset, so later movement of the object does not move it.
                m_CullingGroup.SetBoundingSpheres(new[] { new BoundingSphere(transform.position + cullingOffset, cullingRadius) });
                m_CullingGroup.SetBoundingSphereCount(1);
                m_CullingGroup.onStateChanged += OnStateChanged;

                // Applies the current visibility right away instead of waiting for the first state
                // change.
                Cull(m_CullingGroup.IsVisible(0));
            }

            m_CullingGroup.enabled = true;


            // Removing the handler before adding it keeps exactly one subscription across repeated
            // enable and disable cycles.
            CameraManager.OnCameraChange -= OnCameraChange;
            CameraManager.OnCameraChange += OnCameraChange;
        }

        void OnCameraChange()
        {
            if (m_CullingGroup != null)
            {
                m_CullingGroup.targetCamera = CameraManager.CurrentCamera;
            }
        }

        void OnDisable()
        {
            if (m_CullingGroup != null) m_CullingGroup.enabled = false;

            // Culling is off while disabled, so the system is restarted and its renderers
            // re-enabled rather than left paused and hidden.
            if(target !=null)
                target.Play();

            SetRenderers(true);
        }

        void OnDestroy()
        {
            // CullingGroup holds native memory, so it is disposed here. Disabling it alone would
            // not free it.
            if (m_CullingGroup != null) m_CullingGroup.Dispose();

            CameraManager.OnCameraChange -= OnCameraChange;
        }

        void OnStateChanged(CullingGroupEvent sphere)
        {
            Cull(sphere.isVisible);
        }

        void Cull(bool visible)
        {
            if(visible)
            {
                target.Play();
                SetRenderers(true);
            }
            else
            {
                target.Pause();
                SetRenderers(false);
            }
        }

        void SetRenderers(bool enable)
        {
            foreach (var r in m_ParticleRenderers) r.enabled = enable;
        }

        void OnDrawGizmos()
        {
            if (enabled)
            {
                Color newColor = Color.yellow;

                // Gray shows that the group currently reports the sphere as invisible, yellow that
                // it is visible or not yet created. The gizmo uses the current position, which can
                // differ from the captured sphere.
                if (m_CullingGroup != null && !m_CullingGroup.IsVisible(0))
                {
                    newColor = Color.gray;
                }

                Gizmos.color = newColor;
                Gizmos.DrawWireSphere(transform.position + cullingOffset, cullingRadius);
            }

        }
    }
}
