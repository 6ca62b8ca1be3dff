/*
 * Captures screenshots when the hotkey is pressed and the game's keyboard is enabled. LateUpdate
 * starts a coroutine that calls PreScreenshot and broadcasts ScreenshotStateChanged(true), then
 * waits for the end of the frame and captures to a timestamped file under
 * persistentDataPath/Screenshots. After one more frame it calls PostScreenshot, broadcasts false,
 * sends a GenericMessage and logs the path.
 */
using System.Collections;
using System.Collections.Generic;
using Garrato;
using Garrato.UI;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class ScreenshotManager : MonoBehaviour
    {
        [ClearOnReload]
        public static ScreenshotManager instance;

        public string hotkey;
        public float renderSizeMultiplier = 1.0f;
        private Camera screenshotCamera;
        public FileType fileType;
        public System.Action PreScreenshot;
        public System.Action PostScreenshot;

        public static System.Action<bool> ScreenshotStateChanged;

        /// <summary>
        /// The most recently woken instance becomes the static instance.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        private void LateUpdate()
        {
            if (GarratoGame.instance != null && !GarratoGame.instance.keyboardDisabled)
            {
                if (Input.GetKeyDown(hotkey))
                {
                    StartCoroutine(TakeScreenshot());
                }
            }
        }

        IEnumerator TakeScreenshot()
        {
            PreScreenshot?.Invoke();
            ScreenshotStateChanged?.Invoke(true);
            // Capture happens only after the frame rendered with PreScreenshot's changes has
            // finished.
            yield return new WaitForEndOfFrame();

            string fileName = CaptureScreenshot();
            
            yield return null;
            
            PostScreenshot?.Invoke();
            ScreenshotStateChanged?.Invoke(false);
            
            MessagingSystem.SendLegacyMessage(new GenericMessage()
            {
                content = "Took Screenshot"
            });
            
            Debug.Log("Screenshot saved to: " + fileName);
        }

        /// <summary>
        /// Ends in a slash so that a file name can be appended directly.
        /// </summary>
        public string GetSaveDirectory()
        {
            return Application.persistentDataPath + "/Screenshots/";
        }

        private string CheckSaveDirectory()
        {
            string path = GetSaveDirectory();
            
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            
            return path;
        }

        public string CaptureScreenshot()
        {
            var filePath = CheckSaveDirectory() + GetFileName();
            // The super-size factor must be an integer, so the multiplier is rounded up: 1.5 gives
            // 2, a capture at twice the screen resolution.
            ScreenCapture.CaptureScreenshot(filePath, Mathf.CeilToInt(renderSizeMultiplier));
            
            return filePath;
        }

        /// <summary>
        /// Names are timestamped to the second, so two captures in the same second share a name.
        /// </summary>
        public string GetFileName()
        {
            string fileName = "Garrato_";
            fileName += System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            
            if (fileType == FileType.JPG)
            {
                fileName += ".jpg";
            }
            else if (fileType == FileType.PNG)
            {
                fileName += ".png";
            }

            return fileName;
        }

        public enum FileType
        {
            PNG,
            JPG
        }
    }
}
