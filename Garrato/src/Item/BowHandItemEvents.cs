/*
 * Animates a bow's aim blend shape and swaps between the skinned renderer and a static copy of its
 * mesh. Start builds a child with a MeshFilter and MeshRenderer that reuse the skinned mesh and
 * material, and shows that copy by default. Aim start and aim end each stop any running coroutine
 * and start AimShapeKey toward the full or zero weight. The coroutine shows the skinned renderer
 * while the weight moves and, when the move ends at zero, switches back to the static copy.
 */
using Garrato.Animation;
using Garrato.Item;
using System.Collections;
using UnityEngine;

namespace Garrato.Item
{
    public class BowHandItemEvents : SimpleHandItemComponent
    {
        public int aimBlendShapeIndex = 0;
        public int blendShapeMax = 100;
        public float unAimSpeed = 1;

        private SkinnedMeshRenderer skinnedMeshRenderer;
        private MeshRenderer swappedMeshRenderer;
        private MeshFilter swappedMeshFilter;

        private Coroutine coroutine;

        private void Start()
        {
            skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
            // Without a SkinnedMeshRenderer nothing is built. Every other method checks this field
            // before touching the swapped renderer, which stays null in that case.
            if (skinnedMeshRenderer == null)
            {
                return;
            }
            skinnedMeshRenderer.SetBlendShapeWeight(aimBlendShapeIndex, 0);

            // Generate mesh object
            GameObject child = new GameObject();
            // The child sits at the parent's origin with identity rotation and unit scale, so the
            // static copy overlaps the skinned mesh exactly. Copying the layer keeps it visible to
            // the same cameras.
            child.transform.parent = transform;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localPosition = Vector3.zero;
            child.transform.localScale = Vector3.one;
            child.layer = gameObject.layer;

            swappedMeshFilter = child.AddComponent<MeshFilter>();
            swappedMeshRenderer = child.AddComponent<MeshRenderer>();

            swappedMeshRenderer.sharedMaterial = skinnedMeshRenderer.sharedMaterial;
            swappedMeshFilter.sharedMesh = skinnedMeshRenderer.sharedMesh;
            swappedMeshRenderer.shadowCastingMode = skinnedMeshRenderer.shadowCastingMode;

            EnableSwappedMesh();
        }

        protected override void OnDeath(DamageContext context)
        {
            base.OnDeath(context);
            EnableSwappedMesh();
        }

        protected override void OnAimStart()
        {
            if (skinnedMeshRenderer == null)
            {
                return;
            }

            // Only one weight animation runs at a time. A stopped coroutine never reaches its own
            // EnableSwappedMesh, so the new coroutine decides which renderer ends up visible.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }

            BowItem item = handItem as BowItem;
            // A missing bow, state handler or multiplier falls back to 1, and speed is in weight
            // units per second. For example, bowAnimAimSpeed 200 with multiplier 1 moves the
            // weight from 0 to 100 in about 0.5 s.
            float animationSpeed = (item?.stateHandler as AimingItemHandStateHandler)?.bowAnimAimSpeed ?? 1;

            coroutine = StartCoroutine(AimShapeKey(blendShapeMax, animationSpeed * (item?.itemData.aimAnimationSpeedMultiplier.Get() ?? 1), false));
        }

        protected override void OnAimEnd(bool attackSuccess)
        {
            if (skinnedMeshRenderer == null)
            {
                return;
            }

            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }

            BowItem item = handItem as BowItem;
            coroutine = StartCoroutine(AimShapeKey(0, unAimSpeed * (item?.itemData.aimAnimationSpeedMultiplier.Get() ?? 1), true));
        }

        private void EnableSwappedMesh()
        {
            if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.enabled = false;
                swappedMeshRenderer.enabled = true;
                swappedMeshRenderer.shadowCastingMode = skinnedMeshRenderer.shadowCastingMode;
            }
        }

        private void DisableSwappedMesh()
        {
            if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.enabled = true;
                swappedMeshRenderer.enabled = false;
                swappedMeshRenderer.shadowCastingMode = skinnedMeshRenderer.shadowCastingMode;
            }
        }

        private IEnumerator AimShapeKey(float goal, float speed, bool enableSwappedOnComplete)
        {
            if (skinnedMeshRenderer == null)
            {
                yield break;
            }

            // Only the aim-in direction waits for the state handler's delay, which is 1 second
            // when no handler is found. Returning to zero starts at once.
            if (goal != 0)
            {
                float bowAnimAimDelay = ((handItem as BowItem)?.stateHandler as AimingItemHandStateHandler)?.bowAnimAimDelay ?? 1;
                yield return new WaitForSeconds(bowAnimAimDelay);
            }

            DisableSwappedMesh();

            float current = skinnedMeshRenderer.GetBlendShapeWeight(aimBlendShapeIndex);
            bool extend = true;
            if (goal < current)
            {
                extend = false;
            }

            // Direction is fixed once from the starting weight. Stepping stops on the first frame
            // the weight reaches or passes goal, so the last value can overshoot by less than one
            // frame's step. When goal equals the current weight, the loop does not run.
            while ((extend && goal > current) || (!extend && goal < current))
            {
                if (extend)
                {
                    current += speed * Time.deltaTime;
                }
                else
                {
                    current -= speed * Time.deltaTime;
                }

                skinnedMeshRenderer.SetBlendShapeWeight(aimBlendShapeIndex, current);
                yield return null;
            }

            if (enableSwappedOnComplete)
            {
                EnableSwappedMesh();
            }
        }
    }
}
