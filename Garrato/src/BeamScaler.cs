/*
 * Stretches scaleTransform between transformA and transformB each frame. It sits at their midpoint
 * with fixed width and height on x and y, its local z scale equals their distance, and its forward
 * axis points from B toward A.
 */
using UnityEngine;

namespace Garrato
{
    public class BeamScaler : MonoBehaviour
    {
        [SerializeField]
        private Transform scaleTransform;

        [SerializeField]
        private float width;

        [SerializeField]
        private float height;

        [SerializeField]
        private Transform transformA;

        [SerializeField]
        private Transform transformB;

        private void Update()
        {
            if (scaleTransform == null)
            {
                return;
            }

            Vector3 midpoint = (transformA.position + transformB.position) / 2;
            float length = Vector3.Distance(transformA.position, transformB.position);
            scaleTransform.position = midpoint;
            scaleTransform.localScale = new Vector3(width, height, length);
            // LookRotation needs a non-zero direction, so the rotation is left as it was when both
            // ends coincide.
            if (transformA.position != transformB.position)
            {
                scaleTransform.transform.rotation = Quaternion.LookRotation((transformA.position - transformB.position).normalized);
            }
        }
    }
}
