/*
 * Hides a UI element during screenshots by setting its CanvasGroup alpha to 0 on the
 * ScreenshotManager's pre event and to 1 on the post event. Alpha is always restored to 1, not to
 * its earlier value.
 */
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(CanvasGroup))]
    public class DisableOnScreenshot : MonoBehaviour
    {
        void OnEnable()
        {
            ScreenshotManager.instance.PreScreenshot += OnPreScreenshot;
            ScreenshotManager.instance.PostScreenshot += OnPostScreenshot;
        }

        void OnDisable()
        {
            ScreenshotManager.instance.PreScreenshot -= OnPreScreenshot;
            ScreenshotManager.instance.PostScreenshot -= OnPostScreenshot;
        }

        void OnPreScreenshot()
        {
            GetComponent<CanvasGroup>().alpha = 0;
        }

        void OnPostScreenshot()
        {
            GetComponent<CanvasGroup>().alpha = 1;
        }
    }
}
