/*
 * Hosts a pausing debug layer that swaps the normal UI canvas for a Dear ImGui window and draws
 * tabs that other components register in a shared static list. Enabling the layer creates or
 * reuses the ImGui object, points it at the current camera and hooks OnLayout into the ImGui
 * layout event; disabling reverses this. While the Lock checkbox is on, enable and disable only
 * toggle lostFocus, so the window stays live. OnLayout lays out one button per usable tab,
 * wrapping rows by an assumed width, then invokes the chosen tab's draw callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrato.UI;
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;
using System.Linq;
using ImGuiNET.Unity;
using UnityEngine.SceneManagement;
using ImGuiNET;

namespace Garrato.UI.Debugging
{
    [ScanClassForReload]
    public class DearDebuggingScreenUI : LayerUI
    {
        [HeaderAttribute("Customization")]
        [SerializeField]
        private ShaderResourcesAsset shaders;

        [SerializeField]
        private StyleAsset style;

        [SerializeField]
        private CursorShapesAsset cursorShapes;

        [SerializeField]
        private RenderImGuiFeature renderFeature;

        [HeaderAttribute("References")]
        [SerializeField]
        private Canvas uiCanvas;

        /// <summary>
        /// Assumed width in pixels of each tab button, used only to decide when OnLayout starts a
        /// new button row.
        /// </summary>
        [SerializeField]
        private float tabWidthAssume = 200f;

        DearImGui imGUI;

        /// <summary>
        /// Backs the Lock checkbox; while true, OnEnable and OnDisable leave the ImGui window,
        /// event hooks and keyboard state untouched.
        /// </summary>
        bool allowLostFocus = false;

        /// <summary>
        /// Set when the layer is disabled while locked and cleared when it is enabled again;
        /// OnLayout then draws only the selected tab.
        /// </summary>
        bool lostFocus = false;

        /// <summary>
        /// Index into debuggingTabs, not a count of drawn buttons, so it can point at a null
        /// padding slot.
        /// </summary>
        int visibleTab = 0;

        
        [ClearOnReload]
        private static List<DearDebuggingTab> debuggingTabs;
        public class DearDebuggingTab
        {
            /// <summary>
            /// Called each layout with true when the layer has lost focus under Lock, otherwise
            /// with the current Lock state.
            /// </summary>
            public Action<bool> DrawGUILayout;

            public string tabName;
            public DearDebuggingTab(string tabName, Action<bool> DrawGUILayout)
            {
                this.tabName = tabName;
                this.DrawGUILayout = DrawGUILayout;
            }
        }

        /// <summary>
        /// Appends when insert is -1; otherwise pads with nulls up to insert and inserts there,
        /// shifting any later entries right. Example: with two tabs and insert 5, three nulls are
        /// added (count 5) and the tab lands at index 5, giving count 6.
        /// </summary>
        public static void RegisterTab(DearDebuggingTab tab, int insert = -1)
        {
            if(debuggingTabs == null)
            {
                debuggingTabs = new List<DearDebuggingTab>();
            }

            if(insert == -1)
            {
                debuggingTabs.Add(tab);
                return;
            }
            else
            {
                while(debuggingTabs.Count < insert)
                {
                    debuggingTabs.Add(null);
                }
                debuggingTabs.Insert(insert, tab);
            }
        }

        public static void UnregisterTab(DearDebuggingTab tab)
        {
            if(debuggingTabs == null)
            {
                debuggingTabs = new List<DearDebuggingTab>();
            }
            debuggingTabs.Remove(tab);
        }



        public override PauseType PausesGame()
        {
            return PauseType.Pause;
        }

        void OnEnable()
        {
            // Locked: the layer was only hidden, so the ImGui object and event subscriptions from
            // the previous enable are still in place.
            if(allowLostFocus)
            {
                lostFocus = false;
                return;
            }

            if (imGUI == null)
            {
                GameObject imGUIObject = new GameObject();
                imGUIObject.name = "Dear Debugger GUI";
                // Kept inactive while the component is added and configured, so in Unity its Awake
                // and OnEnable run only after assets, defaults, render feature and camera are set.
                imGUIObject.SetActive(false);
                imGUI = imGUIObject.AddComponent<DearImGui>();
                // init, draw to proper camera
                imGUI.SetAssetCustomization(shaders, style, cursorShapes);
                imGUI.SetDefaults();
                imGUI._renderFeature = renderFeature;

                OnCameraChange();
                imGUIObject.SetActive(true);
            }
            else
            {
                OnCameraChange();
            }

            uiCanvas.enabled = false;
            imGUI.gameObject.SetActive(true);
            CameraManager.OnCameraChange += OnCameraChange;
            ImGuiUn.Layout += OnLayout;
            GarratoGame.instance.SetKeyboardDisabled(true);
        }

        void OnCameraChange()
        {
            imGUI.SetCamera(CameraManager.CurrentCamera);
        }

        void OnDestroy()
        {
            if (imGUI != null)
            {
                Destroy(imGUI.gameObject);
            }
        }

        void OnDisable()
        {
            // Keeps the window, subscriptions and disabled keyboard in place, so the ImGui window
            // stays on screen after the layer closes.
            if(allowLostFocus)
            {
                lostFocus = true;
                return;
            }

            uiCanvas.enabled = true;

            if (imGUI != null)
            {
                imGUI.gameObject.SetActive(false);
            }

            CameraManager.OnCameraChange -= OnCameraChange;
            ImGuiUn.Layout -= OnLayout;
            GarratoGame.instance.SetKeyboardDisabled(false);

        }

        void OnLayout()
        {
            if(debuggingTabs.Count == 0) return;

            ImGuiWindowFlags mainWindowFlags = ImGuiWindowFlags.NoSavedSettings;

            // Unlocked: the window is pinned and sized below; locked: it can be moved and sizes
            // itself to its content.
            if(!allowLostFocus)
            {
                mainWindowFlags = mainWindowFlags | ImGuiWindowFlags.NoMove | ImGuiWindowFlags.NoResize | ImGuiWindowFlags.AlwaysVerticalScrollbar;
            }
            else
            {
                mainWindowFlags |= ImGuiWindowFlags.AlwaysAutoResize;
            }

            ImGui.Begin("Debugger", mainWindowFlags);

            // This has to be live or you can not exit
            if(lostFocus)
            {
                // The null-conditional calls skip padding slots and tabs without a callback.
                debuggingTabs[visibleTab]?.DrawGUILayout?.Invoke(true);
                ImGui.End();
                return;
            }
            
            ImGui.Checkbox("Lock", ref allowLostFocus);
            if(!allowLostFocus)
            {
                ImGui.SetWindowPos(new Vector2(20, 20));
                // Left half of the screen with a 20-pixel margin; Screen.width / 2 is integer
                // division.
                ImGui.SetWindowSize(new Vector2(Screen.width / 2, Screen.height - 40));
            }

            float windowRightX = ImGui.GetWindowWidth();

            float tabsWidth = 0;
            for(int i = 0; i < debuggingTabs.Count; i++)
            {
                if(debuggingTabs[i] != null && debuggingTabs[i].DrawGUILayout != null && debuggingTabs[i].tabName != null)
                {
                    // Text after ## is only the ImGui ID, so tabs with equal names still get
                    // distinct buttons.
                    if(ImGui.Button(debuggingTabs[i].tabName + "##" + i.ToString()))
                    {
                        visibleTab = i;
                    }

                    tabsWidth += tabWidthAssume;

                    // Keeps the next button on the same row while another assumed-width button
                    // fits. Example: width 900 and tabWidthAssume 200 give totals 200, 400, 600
                    // with SameLine, then 800 where 1000 is not below 900, so a new row starts
                    // after four buttons.
                    if(tabsWidth + tabWidthAssume < windowRightX && i + 1 < debuggingTabs.Count)
                    {
                        ImGui.SameLine();
                    }
                    else
                    {
                        tabsWidth = 0;
                    }
                }
            }
            ImGui.Separator();
            // The null checks cover the padding slots. Null slots get no button, so they can only
            // be reached through the initial visibleTab of
            // 0.
            if(visibleTab < debuggingTabs.Count && debuggingTabs.Count > 0)
            {
                debuggingTabs[visibleTab]?.DrawGUILayout?.Invoke(allowLostFocus);
            }
            

            ImGui.End();
        }

    /// <summary>
    /// Opens the HUD layer one frame after the call, then teleports the player on the frame after
    /// that; position and map are captured by the local coroutine.
    /// </summary>
    public static void DelayTeleport(Vector3 position, MapData map = null)
    {
        //Post Pone Deactivate for once cell change
        CoroutineManager.RunExternalCoroutine(PostPoneDelayTeleport());
        IEnumerator PostPoneDelayTeleport()
        {
            yield return null;
            GarratoGame.instance.gameUI.hudLayer.OpenLayer();

            // A additional frame is needed. 
            yield return null;
            PlayerCharacter.instance.TeleportFar(position, map, false);
        }
    }
    }
    
}
