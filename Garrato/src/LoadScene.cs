/*
 * On start, waits delay seconds of unscaled time, then loads the scene at sceneIndex. It loads at
 * once, or asynchronously while copying progress into a fill image. OpenSceneByName separately
 * loads by name after announcing the scene change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Garrato
{
    public class LoadScene : MonoBehaviour
    {
        public float delay = 0.0f;
        public int sceneIndex;
        public string sceneName;

        public bool async = false;
        public Image loadingBar;

        IEnumerator Start()
        {
            yield return new WaitForSecondsRealtime(delay);

            if (async)
            {
                AsyncOperation operation = SceneManager.LoadSceneAsync(sceneIndex);
                while (!operation.isDone)
                {
                    loadingBar.fillAmount = operation.progress;
                    // This wait uses scaled time, unlike the starting delay, so with a time scale
                    // of zero the bar stops updating.
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else
                SceneManager.LoadScene(sceneIndex);
        }

        /// <summary>
        /// Uses sceneName and ignores both sceneIndex and delay; listeners are notified before the
        /// load starts.
        /// </summary>
        public void OpenSceneByName()
        {
            GarratoMaster.TriggerOnActiveSceneChange();
            SceneManager.LoadScene(sceneName);
        }
    }
}
