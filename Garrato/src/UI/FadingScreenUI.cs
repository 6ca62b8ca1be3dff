/*
 * Fades a set of UI graphics in and out using unscaled time, so fades still run while the time
 * scale is zero. FadeIn and FadeOut only set flags and speeds. Update then steps the master alpha
 * each frame until it passes 1 or 0, and ModifyAlpha applies the same step, scaled per image, to
 * every graphic. Show and Hide jump straight to full or zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class FadingScreenUI : MonoBehaviour
    {
        /// <summary>
        /// Decides when a fade stops and whether the images are active, which they are only while
        /// it is above 0. It is not clamped and can end one step past 0 or 1.
        /// </summary>
        private float alpha = 1; // 0 - 1
        public float fadeInSpeed = 1;
        public float fadeOutSpeed = 1;

        [System.Serializable]
        public struct FadingImage
        {
            public Graphic image;
            /// <summary>
            /// Scales each frame's step for this image. With a multiplier of 0.5, the image is at
            /// about half opacity when the master alpha reaches 1.
            /// </summary>
            public float speedMultiplier;
        }

        public List<FadingImage> fadingImages;

        private float currentFadeInSpeed;
        private float currentFadeOutSpeed; 

        public bool fadeInOnEnable;
        public float onEnableDelay;

        private bool fadingIn;
        private bool fadingOut;

        public float Alpha
        {
            get { return alpha; }
        }

        void OnEnable()
        {
            currentFadeInSpeed = fadeInSpeed;
            currentFadeOutSpeed = fadeOutSpeed; 

            // Both cases start fully transparent; only the second then schedules a fade in after
            // onEnableDelay real seconds.
            if(!fadeInOnEnable)
            {
                SetImageAlpha(0);
            }
            else
            {
                SetImageAlpha(0);
                StartCoroutine(EnableFade());
            }

            IEnumerator EnableFade()
            {
                yield return new WaitForSecondsRealtime(onEnableDelay);
                FadeIn();
            }
        }


        public void StopFade()
        {
            fadingIn = false;
            fadingOut = false;
        }

        public void FadeIn(float speed = -1)
        {
            // -1 means use the default fadeInSpeed.
            if(speed == -1)
                currentFadeInSpeed = fadeInSpeed; 
            else
                currentFadeInSpeed = speed;

            fadingIn = true;
            fadingOut = false;
        }

        public void FadeOut(float speed = -1)
        {
            if (speed == -1)
                currentFadeOutSpeed = fadeOutSpeed;
            else
                currentFadeOutSpeed = speed;

            fadingIn = false;
            fadingOut = true;
        }

        public void Show()
        {
            // The fade flags are left as they were, so a running fade out continues from full
            // opacity.
            SetImageAlpha(1);
        }

        public void Hide()
        {
            SetImageAlpha(0);
        }

        void Update()
        {
            if (fadingIn)
            {
                if (alpha >= 1)
                {
                    fadingIn = false;
                }
                else
                {
                    // Example: a speed of 1 at 60 frames per second adds about 0.0167 per frame
                    // and reaches 1 in about a second.
                    ModifyAlpha(currentFadeInSpeed * Time.unscaledDeltaTime);
                }
            }

            if (fadingOut)
            {
                if (alpha <= 0)
                {
                    fadingOut = false;
                }
                else
                {
                    ModifyAlpha(-currentFadeOutSpeed * Time.unscaledDeltaTime);
                }
            }
        }

        void ModifyAlpha(float delta)
        {
            alpha += delta;

            if (alpha > 0)
            {
                SetImageActive(true);
            }
            else
            {
                SetImageActive(false);
            }

            foreach (FadingImage fading in fadingImages)
            {
                // Each image's own alpha is stepped rather than set from the master alpha.
                float a = fading.image.color.a + (delta * fading.speedMultiplier);
                fading.image.color = new Color(fading.image.color.r, fading.image.color.g, fading.image.color.b, a);
            }
        }

        void SetImageAlpha(float a)
        {
            alpha = a;

            if (alpha > 0)
            {
                SetImageActive(true);
            }
            else
            {
                SetImageActive(false);
            }

            foreach (var fading in fadingImages)
            {
                fading.image.color = new Color(fading.image.color.r, fading.image.color.g, fading.image.color.b, a);
            }            
        }

        void SetImageActive(bool active)
        {
            foreach (var fading in fadingImages)
            {
                fading.image.gameObject.SetActive(active);
            }            
        }

    }
}
