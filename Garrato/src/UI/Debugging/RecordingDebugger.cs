/*
 * Adds a "Cinematics" tab to the ImGui debugging screen with controls for time scale, camera
 * smoothing, free camera follow speed, screenshot layers and gameplay recording. Recording moves
 * through the RecordState values. StartRecording reports DelayStart and registers a timer for the
 * start delay; that timer's callback starts capture on the current camera, reports Recording,
 * hooks UpdateLoop into the coroutine manager and can register an auto-stop timer. StopRecording
 * cancels whichever timers exist and reports Off. The flags startedRecordTimer and recording
 * together show which phase is active, and the static event, timer fields and
 * TriggerToggleRecording let other code follow or drive recording.
 */
using System.Collections.Generic;
using UnityEngine;
using ImGuiNET;
using Garrato.Utility;
using System;
using Garrato.Utilities;

namespace Garrato.UI.Debugging
{
    public class RecordingDebugger : MonoBehaviour
    {
        [SerializeField] public Material selectionMaterial; // Used for coloring the layers
        [SerializeField] public Garrato.Utilities.GameplayRecorderTools recorderTools = new GameplayRecorderTools();
        [SerializeField] public GameplayRecorder.RecordingSettings settings = new GameplayRecorder.RecordingSettings();

        /// <summary>
        /// Static so listeners can subscribe without a reference to this component; it is invoked
        /// on each transition between the RecordState values.
        /// </summary>
        public static Action<RecordState> OnRecordStateChange;
        /// <summary>
        /// Written by StartRecording, the auto-stop callback and the timers' progress callbacks so
        /// other code can show countdowns: DelayTimerTime counts down the start delay and
        /// StopTimerTime the auto-stop time.
        /// </summary>
        public static bool StopTimerEnabled = false;
        public static float StopTimerTime = 0f;
        public static float DelayTimerTime = 0f;

        private float timescale = 1f;

        private DearDebuggingScreenUI.DearDebuggingTab tab;

        /// <summary>
        /// A new dictionary is created in each StartRecording and passed to
        /// GameplayRecorderTools.Update on each tick, so data stored there does not carry over
        /// between recordings.
        /// </summary>
        private Dictionary<string, object> instanceData;

        private float delay = 0f;
        private bool enableAutoStop = false;
        private float autoStopTime;
        private Camera recordingCamera;
        /// <summary>
        /// startedRecordTimer is true from StartRecording until the recording ends, including the
        /// delay, while recording turns true only once capture has begun; ToggleRecording and Draw
        /// treat either flag as running.
        /// </summary>
        private bool startedRecordTimer = false;
        private bool recording = false;
        private Timer startTimer;
        private Timer autoStopTimer;

        public enum RecordState
        {
            Off,
            DelayStart,
            Recording
        }

        /// <summary>
        /// A set of selected objects whose renderers form one screenshot layer; invert makes the
        /// layer mean every other renderer in the scene instead.
        /// </summary>
        private class Layer
        {
            public bool invert = false;

            public List<UnityEngine.GameObject> selectedObjects = new List<UnityEngine.GameObject>();

            /// <summary>
            /// The stored invert flag and the argument are combined with XOR: invert=false with
            /// argument true, or invert=true with argument false, returns every scene renderer not
            /// under the selected objects, while equal values return the selected renderers
            /// themselves.
            /// </summary>
            public List<UnityEngine.Renderer> GetLayerRenderers(bool invert)
            {
                List<UnityEngine.Renderer> enabledRenderers = new List<UnityEngine.Renderer>();
                List<UnityEngine.Renderer> selectedRenderers = GetRenderers();
                if (this.invert ^ invert)
                {
                    // FindObjectsOfType searches the whole scene, and Contains scans the selected
                    // list linearly for each renderer found.
                    foreach (UnityEngine.Renderer renderer in UnityEngine.Object.FindObjectsOfType<UnityEngine.Renderer>())
                    {
                        if (selectedRenderers.Contains(renderer) == false)
                        {
                            enabledRenderers.Add(renderer);
                        }
                    }
                }
                else
                {
                    enabledRenderers.AddRange(selectedRenderers);
                }

                return enabledRenderers;
            }

            /// <summary>
            /// Collects the renderers on each selected object and all of its children, skipping
            /// entries that are null or destroyed.
            /// </summary>
            private List<UnityEngine.Renderer> GetRenderers()
            {
                List<UnityEngine.Renderer> rendererList = new List<UnityEngine.Renderer>();

                foreach (UnityEngine.GameObject go in this.selectedObjects)
                {
                    if (go != null)
                    {
                        rendererList.AddRange(go.GetComponentsInChildren<UnityEngine.Renderer>());
                    }
                }
                return rendererList;
            }
        }

        /// <summary>
        /// Each live component subscribes in Start and unsubscribes in OnDestroy, so
        /// TriggerToggleRecording reaches every instance without a reference to any of them; with
        /// none alive the call does nothing.
        /// </summary>
        private static Action ToggleRecordingEvent;
        public static void TriggerToggleRecording()
        {
            ToggleRecordingEvent?.Invoke();
        }

        void Start()
        {
            tab = new DearDebuggingScreenUI.DearDebuggingTab("Cinematics", Draw);
            DearDebuggingScreenUI.RegisterTab(tab);

            ToggleRecordingEvent += ToggleRecording;
        }

        void OnDestroy() {
            ToggleRecordingEvent -= ToggleRecording;
        }

        /// <summary>
        /// Registered with the coroutine manager once capture begins; the recording check stops
        /// tool updates once the auto-stop callback has cleared the flag.
        /// </summary>
        private void UpdateLoop()
        {
            if (recording)
            {
                GameplayRecorderTools.Update(recorderTools, instanceData);
            }
        }

        /// <summary>
        /// A toggle during the start delay counts as running, so it stops and cancels the pending
        /// start timer.
        /// </summary>
        void ToggleRecording()
        {
            if(recording || startedRecordTimer == true)
            {
                StopRecording();
            }
            else
            {
                StartRecording();
            }
        }

        void StartRecording()
        {
            OnRecordStateChange?.Invoke(RecordState.DelayStart);
            RecordingDebugger.StopTimerEnabled = enableAutoStop;
            startedRecordTimer = true;
            instanceData = new Dictionary<string, object>();
            // The delay callback reads fields when it fires, so the camera and enableAutoStop are
            // taken when the delay ends. The progress lambda sets DelayTimerTime to delay minus
            // elapsed t, e.g. a 3 s delay after 1 s shows 2.
            startTimer = Timer.Register(delay, () => {
                OnRecordStateChange?.Invoke(RecordState.Recording);
                recordingCamera = CameraManager.CurrentCamera;
                GameplayRecorder.EnableCapture(recordingCamera, settings);
                recording = true;
                CoroutineManager.RegisterUpdateLoop(UpdateLoop);
                if (enableAutoStop)
                {
                    // Ends capture and resets the state flags directly rather than through
                    // StopRecording; once recording is false, UpdateLoop stops updating the tools.
                    // The progress lambda sets StopTimerTime to the remaining time, e.g. 10 s with
                    // 4 s elapsed gives 6.
                    autoStopTimer = Timer.Register(autoStopTime, () => {
        
                        GameplayRecorder.StopCapture(recordingCamera);
                        OnRecordStateChange?.Invoke(RecordState.Off);
                        RecordingDebugger.StopTimerEnabled = false;
                        startedRecordTimer = false;
                        recording = false;
                    }, t => StopTimerTime = autoStopTime - t);
                }
            }, t => DelayTimerTime = delay - t);
        }

        /// <summary>
        /// Works in either phase: capture is stopped only if it had begun, and each timer is
        /// cancelled and cleared only if set, so a stop during the delay just cancels the pending
        /// start.
        /// </summary>
        void StopRecording()
        {
            OnRecordStateChange?.Invoke(RecordState.Off);
            if (recording)
            {
                GameplayRecorder.StopCapture(recordingCamera);
            }
            if (startTimer != null)
            {
                startTimer.Cancel();
                startTimer = null;
            }
            if (autoStopTimer != null)
            {
                autoStopTimer.Cancel();
                autoStopTimer = null;
            }
            startedRecordTimer = false;
            recording = false;
            CoroutineManager.UnregisterUpdateLoop(UpdateLoop);
        }

        private void EnableLayer(Layer layer)
        {
        }

        private void DisableLayer(Layer layer)
        {
        }

        private List<Layer> layers = new List<Layer>();

        /// <summary>
        /// Maps each recoloured renderer to the material it had before so DisableColors can restore
        /// it; a renderer in several layers keeps its first original.
        /// </summary>
        private Dictionary<UnityEngine.Renderer, UnityEngine.Material> replacedItems = new Dictionary<UnityEngine.Renderer, UnityEngine.Material>();

        private List<UnityEngine.GameObject> disabledObjects = new List<UnityEngine.GameObject>();

        /// <summary>
        /// Restores the original materials, skipping renderers destroyed since they were
        /// recoloured, then starts a new empty map.
        /// </summary>
        private void DisableColors()
        {
            foreach (var replaced in replacedItems)
            {
                if (replaced.Key != null)
                {
                    replaced.Key.sharedMaterial = replaced.Value;
                }
            }
            this.replacedItems = new Dictionary<UnityEngine.Renderer, UnityEngine.Material>();

        }

        /// <summary>
        /// Each layer gets its own copy of selectionMaterial tinted by its index (layer 0 uses
        /// IntToColor(0), layer 1 uses IntToColor(1)), and a renderer already claimed by an earlier
        /// layer keeps that earlier colour.
        /// </summary>
        private void EnableColors()
        {
            int i = 0;
            foreach (Layer layer in layers)
            {
                UnityEngine.Material mat = UnityEngine.Object.Instantiate(this.selectionMaterial);
                mat.color = RandomColorGenerator.IntToColor(i++);
                foreach (UnityEngine.Renderer renderer in layer.GetLayerRenderers(false))
                {
                    if (this.replacedItems.ContainsKey(renderer) == false)
                    {
                        this.replacedItems[renderer] = renderer.sharedMaterial;
                        renderer.sharedMaterial = mat;
                    }
                }
            }
        }

        private bool showLayerScreenshotter;
        private bool showLayerColors;
        /// <summary>
        /// Tab callback that rebuilds every control each frame from the current fields and
        /// settings.
        /// </summary>
        void Draw(bool lostFocus)
        {

            if (ImGui.SliderFloat("Time Scale", ref timescale, 0.1f, 2f))
            {
                GarratoGame.instance.SetToolTimescale(timescale);
            }

            // Smoothing is read from the game settings each frame so changes made elsewhere show
            // here; a value of 0 passes false as the first argument of SetSmoothing.
            float playerSmoothing = GarratoSettings.currentGameSettings.cameraSmoothing;
            if (ImGui.SliderFloat("Player Camera Smoothing", ref playerSmoothing, 0f, 5f))
            {
                GarratoSettings.currentGameSettings.cameraSmoothing = playerSmoothing;
                CameraManager.CurrentCamera.GetComponent<CameraSettings>().SetSmoothing(playerSmoothing != 0, playerSmoothing);
            }
            if (ImGui.TreeNode("Screenshot Layering"))
            {
                for (int i = 0; i < layers.Count; ++i)
                {
                    // Labels carry the layer index and the per-object buttons append ##j, so ImGui
                    // gets a distinct ID for widgets that share the same visible text.
                    if (ImGui.TreeNode($"Layer {i}"))
                    {
                        Layer layer = layers[i];

                        if (ImGui.TreeNode($"Selected Objects #{i}"))
                        {
                            for (int j = 0; j < layer.selectedObjects.Count; ++j)
                            {
                                var so = layer.selectedObjects[j];
                                if (so == null)
                                    continue;
                                ImGui.Text(so.name);

                                if (so.transform.parent != null & ImGui.Button($"Parent##{j}"))
                                {
                                    // Replaces the entry with its parent, moving the selection one
                                    // level up the hierarchy.
                                    layer.selectedObjects[j] = so.transform.parent.gameObject;
                                }
                                ImGui.SameLine();
                                if (ImGui.Button($"Remove##{j}"))
                                {
                                    layer.selectedObjects.RemoveAt(j);
                                    continue;
                                }
                            }
                            ImGui.TreePop();
                        }

                        if (ImGui.Button("Add Player"))
                        {
                            layer.selectedObjects.Add(PlayerCharacter.instance.gameObject);
                        }
                        ImGui.SameLine();
                        // This button is drawn only while the player is looking at something.
                        if (PlayerCharacter.instance.PlayerLookat.currentLookAt != null && ImGui.Button("Add Selected Object"))
                        {
                            layer.selectedObjects.Add(PlayerCharacter.instance.PlayerLookat.currentLookAt.GameObject);
                        }
                        // Only one of Invert and UnInvert is drawn, chosen by the layer's current
                        // flag.
                        if (layer.invert == false && ImGui.Button("Invert"))
                        {
                            layer.invert = true;
                        }
                        else if (layer.invert == true && ImGui.Button("UnInvert"))
                        {
                            layer.invert = false;
                        }
                        ImGui.SameLine();
                        if (ImGui.Button("Clear"))
                        {
                            layer.selectedObjects.Clear();
                        }
                        ImGui.SameLine();
                        if (ImGui.Button("Remove"))
                        {
                            layers.RemoveAt(i);
                        }
                        ImGui.TreePop();
                    }
                }
                if(ImGui.Button("Add Layer"))
                {
                    layers.Add(new Layer());
                }
                ImGui.Spacing();
                if (showLayerColors == false)
                {
                    ImGui.Button("");
                }
                ImGui.TreePop();
            }
            ImGui.Spacing();
            ImGui.Separator();

            ImGui.SliderFloat("Freecam Rotate Follow Speed", ref FreeCamera.cinematicFollowRotateSpeed, 0.1f, 100f);
            ImGui.Spacing();
            ImGui.Separator();


            ImGui.Text("Recording Settings");
            GameplayRecorder.DrawSettingsImGUI(settings);

            // The start delay is read when RECORD is pressed, while the Timer value is read only
            // when the delay ends, so it can still be edited during the delay.
            ImGui.InputFloat("Start Delay", ref delay);

            ImGui.Checkbox("Enable Timer", ref enableAutoStop);
            if (enableAutoStop)
            {
                ImGui.InputFloat("Timer", ref autoStopTime);
            }

            ImGui.Separator();
            ImGui.Text("Tool Settings");
            ImGui.Indent();
            GameplayRecorderTools.DrawSettingsImGUI(recorderTools);
            ImGui.Unindent();

            ImGui.Separator();
            // STOP is offered during both the delay and the recording; the return keeps RECORD
            // from being drawn in the same frame now that both flags have been reset.
            if (recording || startedRecordTimer == true)
            {
                if (ImGui.Button("STOP"))
                {
                    StopRecording();
                    return;
                }
            }
            // RECORD is hidden during the start delay, so a second timer cannot be started.
            if (!recording && startedRecordTimer == false && ImGui.Button("RECORD"))
            {
                StartRecording();
            }
        }
    }
}
