/*
 * Keeps a stack of UI layers in which only the top one is shown, and moves layers on and off it
 * through calls and through keybound hotkeys read each frame. OpenLayer hides the current top and
 * pushes the new layer, while CloseLayer pops the top and shows whatever is beneath it. Both
 * finish in UpdateCurrentLayer, which sets blur and pause from the new top. Hiding and closing
 * happen at once or, for animated layers, after a delay run by per-layer coroutines, so reopening
 * a layer can cancel a pending deactivation. Every visibility change is also broadcast as an
 * OnLayerChangedMessage, and subclasses decide what counts as a base layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrato.Item;
using Garrato.Utility;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato.UI
{
    /// <summary>
    /// Holds each UI panel.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        /// <summary>
        /// Returns the live list; ClearLayerStack assigns a new list, so a reference taken before a
        /// reset no longer follows the stack.
        /// </summary>
        public List<LayerUI> LayerStack => layerStack;

        /// <summary>
        /// The top of the stack is its last element; with an empty stack this is null.
        /// </summary>
        public LayerUI CurrentLayer
        {
            get
            {
                if (layerStack.Count == 0) return null;
                return layerStack[layerStack.Count - 1];
            }
        }
        
        /// <summary>
        /// Sent with isOpen true when a layer is opened or shown again and false when it is hidden
        /// or closed; newMenu is that layer's GameObject.
        /// </summary>
        public class OnLayerChangedMessage
        {
            public bool isOpen;
            public GameObject newMenu;
        }

        public GameObject inventoryTooltipPrefab;
        public Canvas canvas;

        public Volume blurVolume;

        
        /// <summary>
        /// Each entry pairs a layer with the keys that open and close it; Update walks them in list
        /// order, so earlier entries get first claim on a shared key.
        /// </summary>
        public List<KeyboundLayerUI> keyboundLayers;
        /// <summary>
        /// Raised at the end of OpenLayer and CloseLayer, after blur and pause have been set for
        /// the new top layer.
        /// </summary>
        public Action OnLayerChange;

        /// <summary>
        /// Created at runtime on the first SetTooltip call rather than assigned in the inspector.
        /// </summary>
        [NonSerialized]
        public TooltipUI tooltip;

        public void SetTooltip(ITooltipOwner tooltipOwner)
        {
            //Create tooltip if it does not exist already.
            if (tooltip == null)
            {
                // One tooltip instance is created under the canvas and is afterwards only
                // reactivated and handed to the new owner.
                tooltip = Instantiate(inventoryTooltipPrefab, canvas.transform).GetComponent<TooltipUI>();
            }
            else
            {
                tooltip.gameObject.SetActive(true);
            }

            tooltip.SetTooltipOwner(tooltipOwner);
        }

        /// <summary>
        /// A null owner hides the tooltip whoever owns it; otherwise it is hidden only when the
        /// given owner is the one it currently shows, so an owner that lost the tooltip to another
        /// cannot hide it.
        /// </summary>
        public void HideTooltip(ITooltipOwner tooltipOwner = null)
        {
            //Don't exist :shrug:
            if (tooltip == null)
            {
                return;
            }

            //Get rid of tooltip if owner shares owner or owner is null.
            if (tooltip.owner == tooltipOwner || tooltipOwner == null)
            {
                tooltip.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Blocks all hotkeys, including escape, while a dialog message is open, a key slot of the
        /// options listens for its key, the keyboard is disabled or the player is dead.
        /// </summary>
        protected virtual bool CanTriggerKeyboundLayer()
        {
            if (DialogMessageUI.isOpen || InputEditUI.IsListening)
            {
                return false;
            }
            
            if (GarratoGame.instance != null && GarratoGame.instance.keyboardDisabled)
            {
                return false;
            }
            
            if (PlayerCharacter.instance != null && PlayerCharacter.instance.Dead)
            {
                return false;
            }

            return true;
        }

        protected virtual void Update()
        {
            if (!CanTriggerKeyboundLayer())
            {
                // Kind of like UI Lockout.
                return;
            }

            var inDemoMode =  GarratoMaster.Instance.IsInShowcaseMode();

            if (InputManager.GetKeyDown("menuEscape") && CurrentLayer != null)
            {
                var keysType = CurrentLayer.AllowLayerSwitchKeys();
                // Escape closes the top layer when it allows escape and all switch keys, or
                // whenever its switch-key type is AllowEscape; because && binds tighter than ||,
                // AllowEscape() is not consulted in that second case.
                if (CurrentLayer.AllowEscape() && keysType == LayerUI.KeyboundLayerType.AllowAll || keysType == LayerUI.KeyboundLayerType.AllowEscape)
                {
                    CurrentLayer.CloseLayer();
                    return;
                }
            }
            // Any type other than AllowAll stops the keybound switching below, so a layer set to
            // AllowEscape can only be left with escape.
            if (CurrentLayer.AllowLayerSwitchKeys() != LayerUI.KeyboundLayerType.AllowAll)
            {
                return;
            }

            // True when the top layer is itself an entry flagged settingsLayer; it is worked out
            // once, so it reflects the layer that was on top when the frame began.
            bool isOnSettingsLayer = keyboundLayers.FirstOrDefault((f) => f.layer == CurrentLayer)?.settingsLayer ?? false;

            foreach (var keyToLayer in keyboundLayers)
            {
                // Blacklisted entries are skipped in showcase mode and whitelisted ones are
                // skipped outside it.
                if (inDemoMode && keyToLayer.blacklistInDemoMode)
                {
                    continue;
                }

                if (!inDemoMode && keyToLayer.whitelistInDemoMode)
                {
                    continue;
                }

                // A key only counts if no earlier handler used it this frame, and marking it used
                // after closing stops the same press from reopening the layer. For example, with
                // Tab in both key lists of an inventory entry, pressing Tab on the open inventory
                // closes it, and the activate loop then sees Tab as used.
                foreach (var key in keyToLayer.deactivateKeys)
                {
                    bool keyDown = InputManager.GetKeyDown(key);
                    bool isUsed = InputManager.IsInputButtonUsed(key);

                    bool confirm = keyDown && !isUsed;

                    //If the keybind is shared, we want to make sure we're always switching to the correct layer. 
                    if (CurrentLayer == keyToLayer.layer && confirm)
                    {
                        CloseLayer(keyToLayer.layer);
                        InputManager.UseInputButton(key);
                        break;
                    }
                }

                // While a settings layer is on top, only entries that are settings layers
                // themselves may open.
                if (isOnSettingsLayer && !keyToLayer.settingsLayer)
                {
                    continue;
                }

                foreach (var key in keyToLayer.activateKeys)
                {
                    bool keyDown = InputManager.GetKeyDown(key);
                    bool isUsed = InputManager.IsInputButtonUsed(key);

                    bool confirm = keyDown && !isUsed;

                    if (CurrentLayer != keyToLayer.layer && confirm)
                    {
                        // The base class returns false from BaseLayerOpen, so here such entries
                        // never open unless a subclass overrides it.
                        if (keyToLayer.onlyActivateOnBaseLayer && !BaseLayerOpen())
                        {
                            continue;
                        }
                        // Entries meant for the player are ignored while the free camera is on.
                        if (keyToLayer.onlyActivateForPlayer && GarratoGame.instance.freeCameraEnabled)
                        {
                            continue;
                        }

                        // The break stops at the first matching activate key of this entry, but
                        // the outer loop still visits the remaining entries.
                        OpenLayer(keyToLayer.layer, keyToLayer.resetLayerStack);
                        InputManager.UseInputButton(key);
                        break;
                    }
                }
            }
        }

        public virtual bool BaseLayerOpen()
        {
            return false;
        }

        /// <summary>
        /// Ordered bottom to top; a layer appears in it at most once because OpenLayer removes it
        /// before adding it.
        /// </summary>
        protected List<LayerUI> layerStack = new List<LayerUI>();
        /// <summary>
        /// Pending delayed deactivations keyed by layer, started by HideLayer or CloseLayerInternal
        /// for animated layers.
        /// </summary>
        protected Dictionary<LayerUI, Coroutine> closeAnimationCoroutines = new Dictionary<LayerUI, Coroutine>();
        public virtual void OpenLayer(LayerUI layer, bool resetStack = false)
        {
            // A reset closes every open layer with hidden set before the new one is pushed.
            if (resetStack)
            {
                ClearLayerStack();
            }
            //Hide current layer if it exists.
            if (CurrentLayer != null)
            {
                HideLayer(CurrentLayer);
            }
            
            // A null layer still hides or clears what was open, but it pushes nothing and leaves
            // blur, pause and OnLayerChange untouched.
            if (layer == null)
                return;

            // Cancels a deactivation still pending from an earlier hide or close, which would
            // otherwise switch this layer off after it has been opened again.
            if (closeAnimationCoroutines.ContainsKey(layer))
            {
                CoroutineManager.StopACoroutine(closeAnimationCoroutines[layer]);
                closeAnimationCoroutines.Remove(layer);
            }

            // Removing first moves a layer that is already lower in the stack to the top instead
            // of listing it twice.
            layerStack.Remove(layer);

            layerStack.Add(layer);

            // The message goes out before the layer is activated and before OnOpen runs.
            MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = true, newMenu = layer.gameObject });

            layer.gameObject.SetActive(true);
            layer.isOpen = true;
            layer.OnOpen();

            if (layer.enableAnimation)
            {
                layer.PlayAnimation(true);
            }

            UpdateCurrentLayer();
            OnLayerChange?.Invoke();
        }

        /// <summary>
        /// Reads the new top layer; with an empty stack nothing changes, so blur and pause keep
        /// their last values.
        /// </summary>
        protected void UpdateCurrentLayer()
        {
            if (CurrentLayer == null)
                return;

            //Enable blur if needed
            if (blurVolume != null)
            {
                // Blur is either fully on or fully off, weight 1 or 0, with nothing in between.
                if (CurrentLayer.EnableBlurEffect())
                {
                    blurVolume.weight = 1f;
                }
                else
                {
                    blurVolume.weight = 0f;
                }
            }

            //Set pause state based off current layer.
            if (GarratoGame.instance != null)
            {
                // Each of the four PauseType values maps to its own PauseGame and LockMouse calls;
                // any other value leaves the game state as it was.
                if (CurrentLayer.PausesGame() == LayerUI.PauseType.Pause)
                {
                    GarratoGame.instance.PauseGame(true);
                }

                if (CurrentLayer.PausesGame() == LayerUI.PauseType.LockOnly)
                {
                    GarratoGame.instance.PauseGame(true, false);
                }

                if (CurrentLayer.PausesGame() == LayerUI.PauseType.Unpause)
                {
                    GarratoGame.instance.LockMouse(true);
                    GarratoGame.instance.PauseGame(false);
                }

                if (CurrentLayer.PausesGame() == LayerUI.PauseType.UnlockOnly)
                {
                    GarratoGame.instance.PauseGame(false, false);
                    GarratoGame.instance.LockMouse(false);
                }
            }
        }

        /// <summary>
        /// Each pass closes whatever is on top, once for every layer that was open, before the
        /// list is replaced.
        /// </summary>
        private void ClearLayerStack(bool hidden = true)
        {
            if (layerStack.Count > 0)
            {
                // CurrentLayer is read again on each pass, so with three layers open the loop
                // closes the top, then the new top, then the bottom one.
                for (var i = layerStack.Count; i > 0; i--)
                {
                    CloseLayerInternal(CurrentLayer, hidden);
                }
            }
            // Every pass popped one entry, so the old list is already empty; the new list does
            // detach any reference handed out by LayerStack.
            layerStack = new List<LayerUI>();
        }

        /// <summary>
        /// Hides any tooltip, pops the top entry, then shows the layer now on top so it reappears
        /// under the one that closed.
        /// </summary>
        public virtual void CloseLayer(LayerUI layer)
        {
            HideTooltip();

            CloseLayerInternal(layer, false);

            if (CurrentLayer != null)
            {
                ShowLayer(CurrentLayer);
            }

            UpdateCurrentLayer();

            OnLayerChange?.Invoke();
        }

        /// <summary>
        /// Unlike closing, hiding keeps the layer in the stack and leaves isOpen set, so ShowLayer
        /// can bring it back once the layers above it close.
        /// </summary>
        protected void HideLayer(LayerUI layer)
        {
            if (layer.enableAnimation)
            {
                layer.PlayAnimation(false);
                // The hide animation plays first, and OnHide, deactivation and the message wait
                // for disableDelay; the coroutine is stored so OpenLayer or ShowLayer can cancel
                // it.
                closeAnimationCoroutines[layer] = CoroutineManager.RunDelayingCoroutine(layer.disableDelay, () =>
                {
                    layer.OnHide();
                    layer.gameObject.SetActive(false);
                    MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = false, newMenu = layer.gameObject });
                });

            }
            else
            {
                layer.OnHide();
                layer.gameObject.SetActive(false);
                MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = false, newMenu = layer.gameObject });
            }
        }

        protected void ShowLayer(LayerUI layer)
        {
            // A hide still pending from when the layer was covered would deactivate it again.
            if (closeAnimationCoroutines.Remove(layer, out Coroutine hide))
                CoroutineManager.StopACoroutine(hide);

            // OnShow runs before the object is activated, the reverse of the order used when
            // hiding.
            layer.OnShow();
            layer.gameObject.SetActive(true);

            if (layer.enableAnimation)
            {
                layer.PlayAnimation(true);
            }
            
            MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = true, newMenu = layer.gameObject });
        }

        /// <summary>
        /// Always pops the top entry, whichever layer is passed; Update and ClearLayerStack pass
        /// the current top, and the passed layer is the one animated and deactivated.
        /// </summary>
        protected virtual void CloseLayerInternal(LayerUI layer, bool hidden)
        {
            // With an empty stack the call does nothing, not even to the passed layer.
            if (layerStack.Count == 0)
                return;
            
            layerStack.RemoveAt(layerStack.Count - 1);
            
            if (layer.enableAnimation)
            {
                layer.PlayAnimation(false);
                // isOpen only turns false when the delay ends, so for disableDelay seconds a
                // closed animated layer still reports itself open.
                closeAnimationCoroutines[layer] = CoroutineManager.RunDelayingCoroutine(layer.disableDelay, () =>
                {
                    layer.gameObject.SetActive(false);
                    layer.OnClose(hidden);
                    layer.isOpen = false;
                    MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = false, newMenu = layer.gameObject });
                });
            } 
            else
            {
                layer.gameObject.SetActive(false);
                layer.OnClose(hidden);
                layer.isOpen = false;
                MessagingSystem.SendLegacyMessage(new OnLayerChangedMessage { isOpen = false, newMenu = layer.gameObject });
            }
        }
    }
}
