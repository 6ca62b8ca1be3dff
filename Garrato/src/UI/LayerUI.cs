/*
 * Base component for a UI layer that is opened and closed through the GUIManager found in its
 * parents; OpenLayer, CloseLayer and ToggleLayer forward to that manager. Subclasses override the
 * virtual hooks to change blur, escape, pausing, layer-switch keys and the keybinds they expose,
 * and to react to open, close, hide and show. The defaults allow everything, pause the game and
 * play the open and close sounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.UI
{
    public class LayerUI : MonoBehaviour
    {
        public enum KeyboundLayerType
        {
            AllowAll,
            AllowEscape,
            AllowNone
        }
        public enum PauseType
        {
            Pause,
            LockOnly,
            Unpause,
            UnlockOnly,
            None
        }
        public class LayerKeybind
        {
            public KeyCode keyCode;
            public System.Func<string> keybindName;
            public System.Func<bool> keybindEnabled;
        }
        public bool enableAnimation;
        [Tooltip("Use 'open' and 'close' trigger to switch between open or closing animations")]
        public RuntimeAnimatorController animations;

        [Header("Sounds")]
        public List<RaltadexAudioClip> openSounds;
        public List<RaltadexAudioClip> closeSounds;
        /// <summary>
        /// ToggleLayer and Start read this flag; this class never writes it.
        /// </summary>
        [HideInInspector]
        public bool isOpen = false;
        private GUIManager manager;
        public GUIManager Manager 
        {
            get
            {
                // The first manager found is cached. Until one is found, every access searches
                // again and logs an error. Inactive parents are included, and index 0 is the
                // nearest match.
                if (manager == null)
                {
                    var managers = transform.GetComponentsInParent<GUIManager>(true);

                    if (managers.Length == 0)
                        manager = null;
                    else 
                        manager = managers[0];

                    if (manager == null)
                        Debug.LogError("Could not find GUI manager in parent for " + gameObject.name);
                }

                return manager;
            }
        }
        public float disableDelay = 0.2f;
        private Animator animator;
        public virtual void OpenLayer()
        {
            Manager.OpenLayer(this, false);
        }
        public void PlayAnimation(bool open)
        {
            // The Animator is added on first use and runs on unscaled time, so the animations
            // still play when Time.timeScale is zero.
            if (animator == null)
            {
                animator = (Animator)this.gameObject.AddComponent(typeof(Animator));
                animator.runtimeAnimatorController = animations;
                animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            }

            // The controller is expected to react to the "open" and "close" triggers.
            if (open)
                animator.SetTrigger("open");
            else
                animator.SetTrigger("close");
        }

        void Start()
        {
            // A layer starts hidden unless isOpen was set before Start runs.
            if (isOpen == false)
                this.gameObject.SetActive(false);
        }

        public virtual void CloseLayer()
        {
            Manager.CloseLayer(this);
        }

        public virtual void ToggleLayer()
        {
            if (isOpen)
                CloseLayer();
            else
                OpenLayer();
        }

        public virtual bool EnableBlurEffect()
        {
            return true;
        }

        public virtual KeyboundLayerType AllowLayerSwitchKeys()
        {
            return KeyboundLayerType.AllowAll;
        }

        public virtual void OnClose(bool hidden)
        {
            // Closing while hidden stays silent, whereas OnOpen always plays its sounds.
            if(!hidden)
                SoundManager.PlayAudio(closeSounds, MixerGroup.ui, 1f, false, null);
        }

        public virtual void OnOpen()
        {
            SoundManager.PlayAudio(openSounds, MixerGroup.ui, 1f, false, null);
        }

        public virtual void OnHide()
        {
            
        }

        public virtual void OnShow()
        {

        }

        public virtual bool AllowEscape()
        {
            return true;
        }

        public virtual PauseType PausesGame()
        {
            return PauseType.Pause;
        }
        
        /// <summary>
        /// Returns a new empty list on each call, so callers can fill or change it without
        /// affecting later calls.
        /// </summary>
        public virtual List<LayerKeybind> GetVisibleKeybinds()
        {
            return new List<LayerKeybind>();
        }
    }
}
