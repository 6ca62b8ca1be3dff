using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Root of the item preview shown in the inventory: spawns the item's mesh under
    /// meshSpawnTransform, puts it on the preview layer and reports the bounds the camera frames.
    /// </summary>
    public class InventoryItemVisualComponent : MonoBehaviour
    {
        [SerializeField]
        protected Transform meshSpawnTransform;

        protected GameObject createdObject;
        private Bounds camBounds;

        /// <summary>
        /// World bounds of the spawned renderers, measured after ApplyItem.
        /// </summary>
        public Bounds CamBounds => camBounds;

        public virtual void ApplyItem(BaseItem item, int layer)
        {
            createdObject = item.SpawnCollectMesh(meshSpawnTransform, true);
            createdObject.transform.localPosition = Vector3.zero;
            createdObject.transform.localRotation = Quaternion.identity;
            PostProcessMeshes(layer);
        }

        public GameObject GetCreatedObject()
        {
            return createdObject;
        }

        public Transform GetTransform()
        {
            return meshSpawnTransform != null ? meshSpawnTransform : transform;
        }

        /// <summary>
        /// Moves everything under the spawn point to the preview layer, strips colliders and
        /// rigidbodies and measures the bounds.
        /// </summary>
        protected void PostProcessMeshes(int layer)
        {
            Transform root = GetTransform();
            if (createdObject == null && root.childCount > 0)
            {
                createdObject = root.GetChild(0).gameObject;
            }
            foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = layer;
            }
            foreach (Collider collider in root.GetComponentsInChildren<Collider>(true))
            {
                Destroy(collider);
            }
            foreach (Rigidbody body in root.GetComponentsInChildren<Rigidbody>(true))
            {
                Destroy(body);
            }

            bool found = false;
            camBounds = new Bounds(root.position, Vector3.zero);
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>())
            {
                if (!found)
                {
                    camBounds = renderer.bounds;
                    found = true;
                }
                else
                {
                    camBounds.Encapsulate(renderer.bounds);
                }
            }
        }
    }
}
