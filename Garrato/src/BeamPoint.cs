/*
 * Draws a link from this object to a target transform by moving connectingTransform onto the
 * target each frame. ConnectTo switches between connected and disconnected states. It toggles two
 * optional objects, plays connect or disconnect effects, and can destroy this object on
 * disconnect. Update keeps the link end on the target and, when that option is on, drops the link
 * once the distance exceeds autoDisconnectDistance.
 */
using UnityEngine;

namespace Garrato
{
    public class BeamPoint : MonoBehaviour
    {
        [SerializeField]
        private Transform connectingTransform;

        [SerializeField]
        private bool autoDisconnectOnDistance;

        [SerializeField]
        private float autoDisconnectDistance;

        [SerializeField]
        private bool autoDestroyOnDisconnect;

        [SerializeField]
        private Transform disableWhenDisconnected;

        [SerializeField]
        private Transform enableWhenDisconnected;

        [SerializeField]
        private VisualEffect effectOnConnect;

        [SerializeField]
        private VisualEffect effectOnDisconnect;

        /// <summary>
        /// Null while disconnected; set only through ConnectTo.
        /// </summary>
        public Transform trackingTransform { get; private set; }

        /// <summary>
        /// Returns true when the point ends up connected to the given transform, false when it ends
        /// up disconnected.
        /// </summary>
        public bool ConnectTo(Transform transform)
        {
            // Asking for the current target again changes nothing and plays no effect; passing
            // null while already disconnected returns false.
            if (transform == trackingTransform)
            {
                return transform != null;
            }

            bool disconnect = transform == null;

            // A target that is already too far away is treated like null, so the call disconnects
            // instead.
            if (!disconnect && autoDisconnectOnDistance && Vector3.Distance(transform.position, this.transform.position) > autoDisconnectDistance)
            {
                disconnect = true;
            }

            if (disconnect)
            {
                if (disableWhenDisconnected != null)
                {
                    disableWhenDisconnected.gameObject.SetActive(false);
                }

                if (enableWhenDisconnected != null)
                {
                    enableWhenDisconnected.gameObject.SetActive(true);
                }

                // The disconnect effect plays only when there was a link to break.
                if (trackingTransform != null)
                {
                    effectOnDisconnect?.PlayEffect(connectingTransform.position);
                }

                trackingTransform = null;
                // Pulls the link end back onto this object so it no longer sits at the old target.
                connectingTransform.transform.position = this.transform.position;
                if (autoDestroyOnDisconnect)
                {
                    Destroy(gameObject);
                }
                return false;
            }

            if (disableWhenDisconnected != null)
            {
                disableWhenDisconnected.gameObject.SetActive(true);
            }

            if (enableWhenDisconnected != null)
            {
                enableWhenDisconnected.gameObject.SetActive(false);
            }

            trackingTransform = transform;
            effectOnConnect?.PlayEffect(connectingTransform.position);
            return true;
        }

        protected virtual void Awake()
        {
            if (disableWhenDisconnected != null)
            {
                disableWhenDisconnected.gameObject.SetActive(false);
            }

            if (enableWhenDisconnected != null)
            {
                enableWhenDisconnected.gameObject.SetActive(true);
            }
        }

        protected virtual void Update()
        {
            if (trackingTransform == null)
            {
                return;
            }

            connectingTransform.transform.position = trackingTransform.position;

            if (autoDisconnectOnDistance && Vector3.Distance(trackingTransform.position, transform.position) > autoDisconnectDistance)
            {
                ConnectTo(null);
                return;
            }
        }
    }
}
