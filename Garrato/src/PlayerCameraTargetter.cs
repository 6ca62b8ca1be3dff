/*
 * Each frame, places this object at a bone of the parent player's avatar, shifted along the
 * parent's right axis by an offset that eases between a normal and an aiming value. Start finds
 * the player and bone and subscribes to the player's death event. Death stops the following, and
 * OnDestroy removes the subscription.
 */
using UnityEngine;

namespace Garrato
{
    public class PlayerCameraTargetter : MonoBehaviour
    {
        [SerializeField] float aimOffsetAmount = 0.3f;
        [SerializeField] float normalOffsetAmount = 1f;
        [SerializeField] float aimSpeed = 10;

        [SerializeField] string followBone;

        PlayerCharacter player;

        bool followTransform = false;
        Transform followTransformBone;

        float currentOffset = 0;

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawSphere(transform.position + transform.parent.right * normalOffsetAmount, 0.1f);
            Gizmos.DrawSphere(transform.position + transform.parent.right * aimOffsetAmount, 0.1f);
        }

        void Start()
        {
            currentOffset = normalOffsetAmount;
            followTransform = true;
            player = GetComponentInParent<PlayerCharacter>();

            if (player != null)
            {
                followTransformBone = player.avatar.FindBone(followBone);

                player.OnDeathEvent += OnDeath;
            }

        }

        private void Update()
        {
            // With no player or no hand-state handler, this counts as not aiming, so the offset
            // drifts back to normal.
            bool aiming = player != null && (player.CurrentItemHandStateHandler?.EnableAimCamera ?? false);

            // The offset moves at aimSpeed units per second: going from 1 to 0.3 at speed 10 takes
            // 0.07 seconds.
            currentOffset = Mathf.MoveTowards(currentOffset, aiming ? aimOffsetAmount : normalOffsetAmount, aimSpeed * Time.deltaTime);

            if (followTransform && player != null)
            {
                transform.position = followTransformBone.position + transform.parent.right * currentOffset;
            }
        }

        private void OnDestroy()
        {
            if (player != null)
            {
                player.OnDeathEvent -= OnDeath;
            }
        }

        void OnDeath(DamageContext context)
        {
            // After death the object stops being moved, but Update still keeps easing the offset.
            followTransform = false;
        }
    }
}
