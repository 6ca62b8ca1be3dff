/*
 * Shows a smoothed frame rate and frame time in editor and debug builds, and hides the text while
 * a screenshot is taken. In other builds the text is hidden at Start and Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class FPSDisplay : MonoBehaviour
    {
        public Text fpsText;

        float deltaTime = 0.0f;
        float fps;
        float ms;

        bool EnableFPS => Application.isEditor || Debug.isDebugBuild;

        private void Start()
        {
            if (EnableFPS)
                ScreenshotManager.ScreenshotStateChanged += ScreenshotStateChanged;
            else
                fpsText.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (EnableFPS)
                ScreenshotManager.ScreenshotStateChanged -= ScreenshotStateChanged;
        }

        void ScreenshotStateChanged(bool started)
        {
            fpsText.gameObject.SetActive(!started);
        }

        void Update()
        {
            if (!EnableFPS)
                return;

            // Exponential average that takes 10% of each new frame: from 0.020 s, a 0.030 s frame
            // gives 0.021 s, shown as 48 fps and 21.00 ms. Starting from zero, early frames read
            // high until the average settles.
            deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
            fps = 1.0f / deltaTime;
            ms = 1000.0f / fps;

            if (Application.isEditor || Debug.isDebugBuild)
                fpsText.text = string.Format("{0:0.} fps {1:0.00} ms", fps, ms);
        }
    }
}
