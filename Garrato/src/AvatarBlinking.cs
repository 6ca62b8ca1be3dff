/*
 * Drives eye blinking on an avatar by animating one named blend shape across all of the avatar's
 * skinned mesh renderers. Nothing happens until a generated-blend-shapes message arrives for this
 * object's parent AvatarComponent, which fills a renderer list and a matching list of blend shape
 * indices. Update then starts a close-and-reopen Blink coroutine at random intervals while the
 * eyes are open. SetEyesOpen overrides this, and every path writes weights through SetBlinkAmount.
 */
using Garrato.Avatar;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    public class AvatarBlinking : MonoBehaviour
    {
        [SerializeField]
        string blendShapeKey;
        [SerializeField]
        float blinkDelayMin;
        [SerializeField]
        float blinkDelayMax;
        [SerializeField]
        float blinkSpeed;

        List<SkinnedMeshRenderer> renderers = null;
        List<int> shapeKeyIndices = null;
        float blinkTime;
        bool isOpen = true;
        Coroutine blinkCoroutine;

        AvatarComponent avatar;

        void Awake()
        {
            // The first automatic blink waits the full maximum delay.
            blinkTime = Time.time + blinkDelayMax;
            avatar = GetComponentInParent<AvatarComponent>();
            MessagingSystem.AddListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        void OnDestroy()
        {
            MessagingSystem.RemoveListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        void Update()
        {
            if (renderers == null || shapeKeyIndices == null)
            {
                return;
            }

            // No automatic blinks while the eyes are held closed.
            if (isOpen == false)
            {
                return;
            }

            if (blinkTime < Time.time)
            {
                if (blinkCoroutine != null)
                {
                    // Stops any running blink so two coroutines never write the weights at once.
                    StopCoroutine(blinkCoroutine);
                }
                
                blinkCoroutine = StartCoroutine(Blink(true, true));
                // The next blink is scheduled between blinkDelayMin and blinkDelayMax seconds from
                // now.
                blinkTime = Time.time + Random.Range(blinkDelayMin, blinkDelayMax);
            }
        }

        public void SetEyesOpen(bool isOpen)
        {
            this.isOpen = isOpen;

            if (isOpen)
            {
                SetBlinkAmount(0);
            }
            else
            {
                SetBlinkAmount(1);
            }

            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }

            // StartCoroutine cannot run on an inactive object, so the snapped weight is kept as
            // is.
            if (isActiveAndEnabled)
            {
                // Opening gives Blink(false, true), which ends at once because its amount starts
                // at 0. Closing gives Blink(true, false), which ramps from 0 to 1 and stays there.
                blinkCoroutine = StartCoroutine(Blink(!isOpen, isOpen));
            }
        }

        /// <summary>
        /// The amount moves by blinkSpeed * deltaTime per frame. With blinkSpeed 10 at 60 fps that
        /// is about 0.167, so each half takes about 6 frames.
        /// </summary>
        IEnumerator Blink(bool allowClose, bool allowOpen)
        {
            float blinkAmount = 0;

            while (blinkAmount < 1 && allowClose)
            {
                if (renderers == null || shapeKeyIndices == null)
                {
                    yield break;
                }

                blinkAmount += blinkSpeed * Time.deltaTime;

                if (blinkAmount > 1)
                {
                    blinkAmount = 1;
                }

                SetBlinkAmount(blinkAmount);
                yield return null;
            }

            while (blinkAmount > 0 && allowOpen)
            {
                if (renderers == null || shapeKeyIndices == null)
                {
                    yield break;
                }

                blinkAmount -= blinkSpeed * Time.deltaTime;

                if (blinkAmount < 0)
                {
                    blinkAmount = 0;
                }

                SetBlinkAmount(blinkAmount);
                yield return null;
            }
        }

        void SetBlinkAmount(float value)
        {
            if (renderers == null || shapeKeyIndices == null)
            {
                return;
            }

            for (int i = 0; i < renderers.Count; i++)
            {
                // GetBlendShapeIndex gives -1 when a mesh lacks the key, so that renderer is
                // skipped.
                if (shapeKeyIndices[i] == -1)
                {
                    continue;
                }

                renderers[i].SetBlendShapeWeight(shapeKeyIndices[i], value);
            }
        }

        void OnBlendShapeGenerate(AvatarComponent avatar)
        {
            // The message is broadcast for every avatar, so only this object's own avatar is
            // handled.
            if (this.avatar != avatar)
                return;
            
            renderers = avatar.GetSkinnedMeshRenderers();
            shapeKeyIndices = new List<int>();

            for (int i = 0; i < renderers.Count; i++)
            {
                // Builds an index list that runs parallel to renderers, with one entry per
                // renderer.
                shapeKeyIndices.Add(renderers[i].sharedMesh.GetBlendShapeIndex(blendShapeKey));
            }

            // Re-applies the closed state to the newly generated shapes.
            if (isOpen == false)
            {
                SetBlinkAmount(1);
            }
        }
    }
}
