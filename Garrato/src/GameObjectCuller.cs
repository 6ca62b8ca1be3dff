/*
 * Each frame, switches between two objects according to the camera. cullGameObject is active and
 * uncullGameObject inactive only when every enabled test passes, and the reverse otherwise. The
 * tests are a distance check and a box-against-frustum check. With neither test enabled, the
 * object counts as visible. OnDrawGizmosSelected draws the same sphere and box.
 */
using UnityEngine;

namespace Garrato
{
    public class GameObjectCuller : MonoBehaviour
    {
        public Transform cullGameObject;
        public Transform uncullGameObject;

        public bool enableCullDistance = true;
        public float cullDistance = 15;

        public bool enableFrustrumCull = false;
        public Vector3 frustrumCullSize;

        void OnDrawGizmosSelected()
        {
            if (enableCullDistance)
            {
                Gizmos.DrawWireSphere(transform.position, cullDistance);
            }
            if (enableFrustrumCull)
            {
                Gizmos.DrawWireCube(transform.position, transform.TransformVector(frustrumCullSize));
            }
        }

        void Update()
        {
            if (CameraManager.CurrentCamera == null)
            {
                // With no camera, the objects keep whatever state the last frame gave them.
                return;
            }

            bool uncull = true;
            if (enableCullDistance && !CheckDistance())
            {
                uncull = false;
            }
            if (enableFrustrumCull && !CheckFrustrum())
            {
                uncull = false;
            }

            if (cullGameObject != null)
            {
                cullGameObject.gameObject.SetActive(uncull);
            }

            if (uncullGameObject != null)
            {
                uncullGameObject.gameObject.SetActive(!uncull);
            }
        }

        bool CheckDistance()
        {
            // The comparison is strictly less than: with cullDistance 15, a camera 20 away
            // deactivates cullGameObject, and so does one at exactly 15.
            return Vector3.Distance(transform.position, CameraManager.CurrentCamera.transform.position) < cullDistance;
        }

        bool CheckFrustrum()
        {
            return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(CameraManager.CurrentCamera), new Bounds(transform.position, transform.TransformVector(frustrumCullSize)));
        }
    }
}
