/*
 * Reads patch notes from a JSON text asset in Awake and spawns one prefab per patch, up to
 * maxNewsCount, under patchTransform. The news root is activated only when at least one patch
 * exists. The first patch's version is compared with the version stored in PlayerPrefs to decide
 * whether to light the "new" marker, and that version is then stored so the marker shows once per
 * version. ToggleVisibility flips a flag and plays the "show" or "hide" clip with matching sounds,
 * so it relies on Awake having registered those clips first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Garrato.UI {
    public class NewsUI : MonoBehaviour {
        [Serializable]
        public class NewsModel {
            /// <summary>
            /// Index 0 is treated as the current version, so patches are expected newest first.
            /// </summary>
            public PatchModel[] patches;
        }
        
        [Serializable]
        public class PatchModel {
            public string version;
            public PatchCategoryModel[] categories;
        }
        
        [Serializable]
        public class PatchCategoryModel {
            public string categoryName;
            public string[] changes;
        }

        [SerializeField] private TextAsset asset;
        [SerializeField] private GameObject patchPrefab;
        [SerializeField] private Transform newsTransform;
        [SerializeField] private Transform patchTransform;
        [SerializeField] private int maxNewsCount;

        [SerializeField] private UnityEngine.Animation sliderAnimator;
        
        [SerializeField] private AnimationClip showClip;
        [SerializeField] private AnimationClip hideClip;
        [SerializeField] private List<RaltadexAudioClip> showSounds;
        [SerializeField] private List<RaltadexAudioClip> hideSounds;
        [SerializeField] private Transform isNewTransform;
        
        private bool isVisible;

        public void ToggleVisibility() {
            isVisible = !isVisible;
            sliderAnimator.Play(isVisible ? "show" : "hide");
            SoundManager.PlayAudio(isVisible ? showSounds : hideSounds, MixerGroup.ui);
        }
        
        private void Awake() {
            string text = asset.text;
            
            NewsModel news = JsonUtility.FromJson<NewsModel>(text);
            BuildNews(news);

            // The `Length != 0` test short-circuits before `patches[0]` is read. With the default
            // "0", any first run whose latest version is not "0" counts as a new patch.
            bool isNewPatch = news.patches.Length != 0 && PlayerPrefs.GetString("garrato.last-seen-news", "0") != news.patches[0].version;
            isNewTransform.gameObject.SetActive(isNewPatch);

            if (isNewPatch) {
                PlayerPrefs.SetString("garrato.last-seen-news", news.patches[0].version);
            }
            
            sliderAnimator.AddClip(showClip, "show");
            sliderAnimator.AddClip(hideClip, "hide");
        }

        private void BuildNews(NewsModel news) {
            // Example: with 7 patches and maxNewsCount 5, entries 0 to 4 are built. A maxNewsCount
            // of 0 or less builds none.
            for (int i = 0; i < Math.Min(news.patches.Length, maxNewsCount); i++) {
                PatchModel patch = news.patches[i];
                GameObject patchObject = Instantiate(patchPrefab);
                patchObject.transform.SetParent(patchTransform);
                patchObject.transform.localScale = Vector3.one;
                
                NewsItemUI newsItem = patchObject.GetComponent<NewsItemUI>();
                newsItem.Init(patch);
            }
            
            if (news.patches.Length != 0)
                newsTransform.gameObject.SetActive(true);
        }
    }
}
