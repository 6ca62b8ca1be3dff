/*
 * Moves a child to the scene root at Awake, keeping its world pose, then copies this object's
 * position and rotation onto it in every LateUpdate while follow is set. Because it is no longer a
 * child, OnDestroy has to destroy it explicitly.
 */
using UnityEngine;

namespace Garrato
{
    public class DetachChildAndFollow : MonoBehaviour
    {
        [SerializeField] Transform detachChildTransform;
        [SerializeField] bool follow = true;

        void Awake()
        {
            detachChildTransform.transform.SetParent(null, true);
            LateUpdate();
        }

        void OnDestroy()
        {
            if (detachChildTransform != null)
            {
                Destroy(detachChildTransform.gameObject);
            }
        }

        void LateUpdate()
        {
            if (detachChildTransform != null && follow)
            {
                detachChildTransform.transform.position = transform.position;
                detachChildTransform.transform.rotation = transform.rotation;
            }
        }
    }
}
