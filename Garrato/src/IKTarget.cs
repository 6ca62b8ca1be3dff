/*
 * On each physics step, casts a ray down from above the object's rest position and moves the
 * object vertically onto the hit, clamped between maxLowerDistance below rest and
 * maxHigherDistance above it. With no hit, it returns to rest.
 */
using UnityEngine;

public class IKTarget : MonoBehaviour
{
    public Transform target;

    public float maxLowerDistance, maxHigherDistance;
    public LayerMask mask;
    float raycastPadding = 1.5f;

    private Vector3 startingPosition;

    private void Start()
    {
        startingPosition = transform.localPosition;
    }

    private void FixedUpdate()
    {
        var ray = new Ray((transform.parent != null ? transform.parent.TransformPoint(startingPosition) : startingPosition) + new Vector3(0f, maxHigherDistance + raycastPadding, 0f), Vector3.down);
        float raycastDistance = maxHigherDistance + maxLowerDistance + raycastPadding * 2f;

        if (Physics.Raycast(ray.origin, ray.direction, out RaycastHit hit, raycastDistance, mask.value))
        {
            if (hit.distance < raycastPadding)
            {
                transform.localPosition = startingPosition + new Vector3(0f, maxHigherDistance, 0f);
            }
            else if (hit.distance > raycastDistance - raycastPadding)
            {
                transform.localPosition = startingPosition + new Vector3(0f, -maxLowerDistance, 0f);
            }
            else
            {
                // With higher 0.5, lower 0.5 and padding 1.5, the ray starts 2 above rest and runs
                // 4; a hit at 2.3 gives 1.5 + 0.5 − 2.3 = −0.3.
                transform.localPosition = startingPosition + new Vector3(0f, raycastPadding + maxHigherDistance - hit.distance);
            }
        }
        else
        {
            transform.localPosition =  startingPosition;
        }
    }
}
