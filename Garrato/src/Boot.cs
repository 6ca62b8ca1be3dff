/*
 * Loads settings, waits an editor-specific or build delay, then additively loads either the
 * showcase scene or the regular scene asynchronously. Each frame it shows the load progress on the
 * bar and makes the new scene active once it reports loaded. When loading finishes it raises the
 * completion event and schedules unloading of the scene at build index 0.
 */
using System.Collections;
using Garrato;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Boot : MonoBehaviour
{
	private int SceneIndex
	{
		get
		{
			if (GarratoMaster.Instance.IsInShowcaseMode())
			{
				return showcaseSceneIndex;
			}

			return sceneIndex;
		}
	}

	public float editorDelay;

	public float delay;

	public float startLoadingDelay;

	public float completeDelay;

	public float minLoadDelay;

	public int sceneIndex;

	public int showcaseSceneIndex;

	public UnityEvent OnMainMenuLoadComplete;

	public GameObject loadingBarRoot;

	public Image loadingBar;

	private float loadTime;

	private IEnumerator Start()
	{
		GarratoSettings.LoadAllSettingsFromFile();
		if (Application.isEditor)
		{
			yield return new WaitForSecondsRealtime(editorDelay);
		}
		else
		{
			yield return new WaitForSecondsRealtime(delay);
		}

		// Marks when loading began, so the minimum load time at completion is measured from here.
		loadTime = Time.time;
		Application.backgroundLoadingPriority = ThreadPriority.High;
		yield return new WaitForSecondsRealtime(startLoadingDelay);
		AsyncOperation operation = SceneManager.LoadSceneAsync(SceneIndex, LoadSceneMode.Additive);
		while (!operation.isDone)
		{
			Scene sceneByBuildIndex = SceneManager.GetSceneByBuildIndex(SceneIndex);
			if (sceneByBuildIndex.isLoaded)
			{
				SceneManager.SetActiveScene(sceneByBuildIndex);
			}

			loadingBar.fillAmount = operation.progress;
			yield return null;
		}

		OnLoadComplete();
	}

	private void OnLoadComplete()
	{
		SceneManager.SetActiveScene(SceneManager.GetSceneByBuildIndex(SceneIndex));
		OnMainMenuLoadComplete.Invoke();
		// Waits out any remaining minimum load time plus completeDelay, e.g. minLoadDelay 3 with 1
		// second elapsed gives 2 + completeDelay.
		CoroutineManager.RunDelayingCoroutine(Mathf.Max(minLoadDelay - (Time.time - loadTime), 0f) + completeDelay,
			delegate { SceneManager.UnloadSceneAsync(0); }, false);
	}
}
