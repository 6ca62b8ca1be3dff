/*
 * Drives the full-screen loading overlay shown while the game world loads. Start registers the
 * component as the static instance and subscribes OnMainLoadStart and OnMainLoadEnd to the game's
 * load-screen events; OnDestroy removes them again. OnMainLoadStart fades in, picks a random tip,
 * background sprite and colour, zeroes gravity and snapshots the streaming queue's total weight.
 * Update then fills the bar from that snapshot until OnMainLoadEnd restores physics and time
 * settings and fades out. The loadingStarted flag shares this state between the calls, so a second
 * start before an end does nothing.
 */
using System;
using System.Collections.Generic;
using Garrato.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	[ScanClassForReload]
	public class LoadScreenUI : MonoBehaviour
	{
		/// <summary>
		/// The attribute marks this static for clearing on reload; until Start runs again, the
		/// static wrappers below find it null and return without doing anything.
		/// </summary>
		[ClearOnReload]
		public static LoadScreenUI instance = null;

		public TextMeshProUGUI loadingMessageText;
		public List<Sprite> randomLoadScreens;
		public List<Color> colors;
		public GameObject loadingScreenObject;
		public Image randomLoadImage;
		
		public Image loadBar;
		/// <summary>
		/// Weight of the stream queue when loading began; -1 means no snapshot yet, and
		/// UpdateLoadingBar then takes one on its next frame.
		/// </summary>
		private float totalLoadWeight = -1f;

		public FadingScreenUI fadingScreen;

		[NonSerialized]
		public float fadeInTime = 0;

		public bool fadeAtStart;
		public bool disableAutoFade;
		[NonSerialized]
		public bool focusHUDOnClose = true;

		[Header("Blurb")]
		public TMP_Text randomBlurbText;
		public TextAsset randomBlurbList;
		public InputKeySpritesAsset keySpritesAsset;

		private bool loadingStarted = false;

		private string[] blurbs;

		[Serializable]
		public struct FadingImage
		{
			public Image image;
			public float speedMultiplier;
		}

		public static void SetLoadMessage(string message)
		{
			if (instance == null)
				return;

			instance.SetLoadMessageInternal(message);
		}
		public static void ClearLoadMessage(string message)
		{
			if (instance == null)
				return;

			instance.ClearLoadMessageInternal(message);
		}

		public static void ForceFadeIn()
		{
			if (instance == null)
				return;

			instance.OnMainLoadStart();
		}

		public static void ForceFadeOut()
		{
			if (instance == null)
				return;

			instance.OnMainLoadEnd();
		}

		public void SetLoadMessageInternal(string message)
		{

			if (loadingMessageText == null)
				return;

			// activeSelf checks only this object's own flag, so a message is dropped while the
			// overlay object is switched off.
			if (!gameObject.activeSelf)
				return;

			loadingMessageText.text = message;
		}

		public void ClearLoadMessageInternal(string message)
		{
			if (loadingMessageText == null)
				return;

			if (!gameObject.activeSelf)
				return;

			// Clearing happens only when the text still equals the given message, so a stale clear
			// can't wipe a newer message that replaced it.
			if (loadingMessageText.text == message)
				loadingMessageText.text = "";
		}

		public void Start()
		{
			instance = this;

			GarratoGame.OnLoadScreenEnable += OnMainLoadStart;
			GarratoGame.OnLoadScreenDisable += OnMainLoadEnd;

			if(randomBlurbList != null)
			{
				// Each line of the text asset becomes one possible tip, including any blank line.
				blurbs = randomBlurbList.text.Split('\n');
			}

			// With auto fade off the overlay is shown and stays until something external fades it;
			// otherwise fadeAtStart decides whether the scene opens under a loading screen.
			if(!disableAutoFade)
			{
				if (fadeAtStart)
				{
					fadingScreen.Show();
					OnMainLoadStart();
				}
				else
				{
					fadingScreen.Hide();
				}
			} else
			{
				fadingScreen.Show();
			}
		}

		public void Update()
		{
			if (loadingStarted)
			{
				UpdateLoadingBar();
			}
		}

		void OnDestroy()
		{
			GarratoGame.OnLoadScreenEnable -= OnMainLoadStart;
			GarratoGame.OnLoadScreenDisable -= OnMainLoadEnd;
		}

		void UpdateLoadingBar()
		{
			if (WorldStreamer.instance == null)
			{
				return;
			}

			// A snapshot of zero or less is re-read each frame until the queue reports work, and a
			// real zero is forced to 1 so the division below stays defined.
			if (totalLoadWeight <= 0)
			{
				totalLoadWeight = WorldStreamer.instance.streamQueue.GetTotalLoadingBarWeight();
			}
			if (totalLoadWeight == 0)
			{
				totalLoadWeight = 1;
			}
			// t is the share of the starting weight still queued; with 40 at the start and 10
			// left, t is 0.25 and the bar fills to 0.75.
			var t = WorldStreamer.instance.streamQueue.GetTotalLoadingBarWeight() / totalLoadWeight;
			loadBar.fillAmount = 1 - t;
		}

		public void OnSwitchFromMenu(Action onFadeComplete)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;

			OnMainLoadStart();

			// onFadeComplete runs after fadeInTime seconds, giving the overlay time to cover the
			// menu before the caller starts the heavy switch.
			CoroutineManager.RunDelayingCoroutine(fadeInTime, onFadeComplete, true);
		}

		public void OnMainLoadStart()
		{
			// Guards against repeated start events; only OnMainLoadEnd resets the flag.
			if (loadingStarted)
				return;

			// A zero fadeInTime shows the overlay at once; any other value is handed to the fading
			// screen as its fade-in speed.
			if (fadeInTime == 0)
			{
				fadingScreen.Show();
			} else
			{
				fadingScreen.fadeInSpeed = fadeInTime;
				fadingScreen.FadeIn();
			}

			if (randomBlurbText != null && blurbs != null)
			{
				// Random.Range with int bounds excludes the upper bound, so any line index from 0
				// to Length-1 can be picked.
				string newMsg = blurbs[UnityEngine.Random.Range(0, blurbs.Length)];
				try
				{
					newMsg = InputManager.ReplaceKeyCodeString(newMsg, keySpritesAsset);
					newMsg = GarratoMasterData.Instance.ApplyColorCodes(newMsg);
					randomBlurbText.text = newMsg;
				}
				catch(Exception e)
				{
					// If key or colour substitution throws, the failure is only logged and the
					// previous tip text stays on screen.
					Debug.Log("Loadingscreen tip " + newMsg + " failed: " + e.Message);
				}
			}

			Resources.UnloadUnusedAssets();
			Application.backgroundLoadingPriority = ThreadPriority.High;

			// Snapshot the queue's weight now so the bar measures progress from this point;
			// without a streamer it stays -1 and UpdateLoadingBar takes it later.
			if (WorldStreamer.instance != null)
			{
				totalLoadWeight = WorldStreamer.instance.streamQueue.GetTotalLoadingBarWeight();
			} else
			{
				totalLoadWeight = -1;
			}

			loadBar.fillAmount = 0;
			if (loadingMessageText != null)
				loadingMessageText.text = "";

			loadingStarted = true;
			// Gravity stays zero for the whole load and is put back only in OnMainLoadEnd.
			Physics.gravity = Vector3.zero;

			// The HUD opens only in a running game, outside stage mode, when no base layer is open
			// and focusHUDOnClose is still true.
			if(GarratoGame.instance != null && !MonoBehaviourSingleton<GarratoMaster>.Instance.stageMode && !GarratoGame.instance.gameUI.BaseLayerOpen() && focusHUDOnClose)
			{
				GarratoGame.instance.gameUI.hudLayer.OpenLayer();
			}

			GenerateScreen();
		}

		public void OnMainLoadEnd()
		{
			// Undoes the load-time physics change and also resets timeScale and fixedDeltaTime to
			// their game defaults, whatever changed them during loading.
			Physics.gravity = GarratoGame.gravity;
			Time.timeScale = 1;
			Time.fixedDeltaTime = GarratoMaster.fixedDeltaTime;
			Application.backgroundLoadingPriority = ThreadPriority.Low;
			fadingScreen.FadeOut();
			loadingStarted = false;
		}

		public void GenerateScreen()
		{
			// Sprite and tint are picked independently, so any sprite can appear with any colour
			// from the list.
			if(randomLoadScreens.Count > 0 && randomLoadImage != null)
			{
				int i = UnityEngine.Random.Range(0, randomLoadScreens.Count);
				randomLoadImage.sprite = randomLoadScreens[i];
				i = UnityEngine.Random.Range(0, colors.Count);
				randomLoadImage.color = colors[i];
			}
		}
	}
}
