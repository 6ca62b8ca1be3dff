/*
 * Registers a "Graphics" tab with DearDebuggingScreenUI and draws an ImGui panel of rendering
 * stats and debug toggles for lights, foliage, grass, terrain, water, NPCs, particles and
 * materials. Awake binds Unity profiler recorders to named samplers, Update sums their per-frame
 * time and sample counts while the "SRP Batcher" node is open, and after each second of unscaled
 * time it turns the sums into per-frame averages in a text label that Draw shows. Draw is the tab
 * callback and sets enableSRPBatcherDebug, the flag Update reads, each time it draws. Most toggles
 * store what they disabled or replaced, in lists or a dictionary, so the matching enable button
 * restores exactly those objects; whether that store is empty decides which of the two buttons is
 * shown.
 */
using System.Collections.Generic;
using System.Linq;
using GPUInstancer;
using ImGuiNET;
using Pinwheel.Griffin;
using Pinwheel.Griffin.Rendering;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Garrato.FoliageV2;

namespace Garrato.UI.Debugging {

    public class GraphicsDebugger : MonoBehaviour { 
        /// <summary>
        /// Each value's integer is the index of its entry in recordersList, so the two must keep
        /// the same order or Update reads the wrong recorder.
        /// </summary>
        enum SRPBMarkers { kStdRenderDraw, kStdShadowDraw, kSRPBRenderDraw, kSRPBShadowDraw, kRenderThreadIdle, kStdRenderApplyShader, kStdShadowApplyShader, kSRPBRenderApplyShader , kSRPBShadowApplyShader , kPrepareBatchRendererGroupNodes}
 

        /// <summary>
        /// One profiler sampler being tracked: accTime is milliseconds and callCount is sample
        /// blocks, both summed over the frames since the last RazCounters call.
        /// </summary>
        internal class RecorderEntry {
            public string name;
            public string oldName;
            public int callCount;
            public float accTime;
            public Recorder recorder;
        }
        private Dictionary<string, MonoBehaviour> objectSettings = new Dictionary<string, MonoBehaviour>();
        /// <summary>
        /// DrawMaterialOverride indexes this list directly, so it needs at least one material
        /// whenever the "Material Override" node is open.
        /// </summary>
        public List<Material> overrideMaterials;
        private DearDebuggingScreenUI.DearDebuggingTab tab;
        /// <summary>
        /// Non-null only while foliage has been disabled from this panel; this decides whether the
        /// Disable or Enable Foliage button is drawn.
        /// </summary>
        private FoliageRenderer debugDisabledTreeRenderer;
        private FoliageTreeRenderer foliageRenderer;
        /// <summary>
        /// Tracks only what this panel last asked the lights to do; it does not read the lights'
        /// current culling state.
        /// </summary>
        private bool cullingDisabled = false;

        /// <summary>
        /// These lists are static, so they are shared by every instance of this component and keep
        /// their contents after it is destroyed. An empty list means nothing is disabled, and that
        /// selects the Disable button.
        /// </summary>
        private static List<Light> debugDisabledLights = new List<Light>();
        private static List<ParticleSystemRenderer> debugDisabledParticles = new List<ParticleSystemRenderer>();
        private static List<CharacterBase> debugDisabledCharacters = new List<CharacterBase>();
        private static List<MeshRenderer> debugDisabledTerrain = new List<MeshRenderer>();
        /// <summary>
        /// Unlike the static lists above, this belongs to one instance and holds the parent
        /// GameObjects of water volumes, not the volumes.
        /// </summary>
        private List<GameObject> disabledWaters = new List<GameObject>();

        /// <summary>
        /// Draw becomes the tab's callback; OnDestroy unregisters this same tab object.
        /// </summary>
        void Start() {
            tab = new DearDebuggingScreenUI.DearDebuggingTab("Graphics", Draw);
            DearDebuggingScreenUI.RegisterTab(tab);
        }

        /// <summary>
        /// For each entry the current sampler name is tried first and oldName second. If neither is
        /// valid, recorder stays null, Update skips the entry, and its time and count stay zero in
        /// the label.
        /// </summary>
        private void Awake() {
            for (var i = 0; i < recordersList.Length; i++) {
                var sampler = Sampler.Get(recordersList[i].name);
                if (sampler.isValid) {
                    recordersList[i].recorder = sampler.GetRecorder();
                } else if (recordersList[i].oldName != null) {
                    sampler = Sampler.Get(recordersList[i].oldName);
                    if (sampler.isValid)
                        recordersList[i].recorder = sampler.GetRecorder();
                }
            }
        }
 
        
        /// <summary>
        /// The foliage renderer is searched for only when none is held yet, so a later enable keeps
        /// the first one found. showRenderedAmount stays on while this component is enabled and is
        /// cleared in OnDisable.
        /// </summary>
        private void OnEnable() {
            InitPostProcessDebugger();
            if (foliageRenderer == null)
                foliageRenderer = (FoliageTreeRenderer) FindObjectOfType(typeof(FoliageTreeRenderer));
GPUInstancerManager.showRenderedAmount = true;
        } 
    
        private void OnDisable() {
GPUInstancerManager.showRenderedAmount = false;
        }

        void OnDestroy() {
            DearDebuggingScreenUI.UnregisterTab(tab);
        }

        /// <summary>
        /// Length in seconds of unscaled time over which stats are averaged before the label is
        /// rebuilt.
        /// </summary>
        private const float kAverageStatDuration = 1.0f;
        private int m_frameCount = 0;
        private float m_AccDeltaTime = 0.0f;

        private float foliageRendererDistMult = 1;
        /// <summary>
        /// Shown until the first averaging window completes.
        /// </summary>
        private string m_statsLabel = "Collecting Stats...";
bool m_oldBatcherEnable;
int overrideMaterialIndex = 0;

/// <summary>
/// Null means no override is active. Otherwise it maps each renderer to the sharedMaterial it had
/// before the override, for the revert button.
/// </summary>
private Dictionary<Renderer, Material> replacedMaterials;

/// <summary>
/// Entry order must match SRPBMarkers. Entries with oldName fall back to that sampler name when the
/// first name is not valid.
/// </summary>
RecorderEntry[] recordersList = new[] {
            new RecorderEntry { name = "RenderLoop.Draw" },
            new RecorderEntry { name = "Shadows.Draw" },
            new RecorderEntry { name = "SRPBatcher.Draw", oldName = "RenderLoopNewBatcher.Draw" },
            new RecorderEntry { name = "SRPBatcherShadow.Draw", oldName = "ShadowLoopNewBatcher.Draw" },
            new RecorderEntry { name = "RenderLoopDevice.Idle" },

            new RecorderEntry { name = "StdRender.ApplyShader" },
            new RecorderEntry { name = "StdShadow.ApplyShader" },
            new RecorderEntry { name = "SRPBRender.ApplyShader" },
            new RecorderEntry { name = "SRPBShadow.ApplyShader" },
            new RecorderEntry { name = "PrepareBatchRendererGroupNodes" },
        };

        void Update() {
            // Stats are only gathered while Draw reports the "SRP Batcher" node open. If Draw
            // stops being called, the flag keeps its last value.
            if (enableSRPBatcherDebug) {
                var srpBatcherUsed = GraphicsSettings.useScriptableRenderPipelineBatching;

                m_AccDeltaTime += Time.unscaledDeltaTime;
                ++m_frameCount;

                for (int i = 0; i < recordersList.Length; i++) {
                    if (recordersList[i].recorder != null) {
                        // A Recorder reports the last completed frame, so each Update adds one
                        // frame's worth. Dividing nanoseconds by 1,000,000 gives milliseconds.
                        recordersList[i].accTime += recordersList[i].recorder.elapsedNanoseconds / 1000000.0f;
                        recordersList[i].callCount += recordersList[i].recorder.sampleBlockCount;
                    }
                }

                // Example: at 60 fps the window closes after about 60 frames, so invFrameCount is
                // 1/60, and an accTime of 120 ms becomes 2 ms per frame.
                if (m_AccDeltaTime >= kAverageStatDuration) {
                    float invFrameCount = 1.0f / m_frameCount;

                    float stdRenderTotalRecordTime = recordersList[(int)SRPBMarkers.kStdRenderDraw].accTime * invFrameCount;
                    float stdShadowTotalRecordTime = recordersList[(int)SRPBMarkers.kStdShadowDraw].accTime * invFrameCount;
                    float srpbRenderTotalRecordTime = recordersList[(int)SRPBMarkers.kSRPBRenderDraw].accTime * invFrameCount;
                    float srpbShadowTotalRecordTime = recordersList[(int)SRPBMarkers.kSRPBShadowDraw].accTime * invFrameCount;
                    float renderThreadIdleRecordTime = recordersList[(int)SRPBMarkers.kRenderThreadIdle].accTime * invFrameCount;

                    float PIR_NodeTitleRecordTime = recordersList[(int)SRPBMarkers.kPrepareBatchRendererGroupNodes].accTime * invFrameCount;
                    // Average frame length in ms; for example 1.0 s over 60 frames is 1000/60,
                    // about 16.67 ms.
                    float GlobalMainLoopTime = (m_AccDeltaTime * 1000.0f) * invFrameCount;

                    // The headline total adds the standard, SRP Batcher and
                    // PrepareBatchRendererGroupNodes times. Render-thread idle time is printed
                    // beside it but is not added to the total.
                    m_statsLabel = System.String.Format(
                        "Accumulated time for RenderLoop.Draw and ShadowLoop.Draw (all threads)\n" +
                        "{0:F2}ms CPU Rendering time ( incl {1:F2}ms RT idle )\n",
                        stdRenderTotalRecordTime + stdShadowTotalRecordTime + srpbRenderTotalRecordTime + srpbShadowTotalRecordTime + PIR_NodeTitleRecordTime,
                        renderThreadIdleRecordTime);
                    // The SRP Batcher breakdown is included only when batching was on when this
                    // Update began.
                    if (srpBatcherUsed) {
                        m_statsLabel += string.Format("  {0:F2}ms SRP Batcher code path\n", srpbRenderTotalRecordTime + srpbShadowTotalRecordTime);
                        // Calls per frame use integer division, so 125 calls over 60 frames shows
                        // as 2.
                        m_statsLabel += string.Format("    {0:F2}ms All objects ( {1} ApplyShader calls )\n", srpbRenderTotalRecordTime, recordersList[(int)SRPBMarkers.kSRPBRenderApplyShader].callCount / m_frameCount);
                        m_statsLabel += string.Format("    {0:F2}ms Shadows ( {1} ApplyShader calls )\n", srpbShadowTotalRecordTime, recordersList[(int)SRPBMarkers.kSRPBShadowApplyShader].callCount / m_frameCount);
                    }
                    m_statsLabel += string.Format("  {0:F2}ms Standard code path\n", stdRenderTotalRecordTime + stdShadowTotalRecordTime);
                    m_statsLabel += string.Format("    {0:F2}ms All objects ( {1} ApplyShader calls )\n", stdRenderTotalRecordTime, recordersList[(int)SRPBMarkers.kStdRenderApplyShader].callCount / m_frameCount);
                    m_statsLabel += string.Format("    {0:F2}ms Shadows ( {1} ApplyShader calls )\n", stdShadowTotalRecordTime, recordersList[(int)SRPBMarkers.kStdShadowApplyShader].callCount / m_frameCount);
                    
                     m_statsLabel += string.Format("  {0:F2}ms PIR Prepare Group Nodes ( {1} calls )\n", PIR_NodeTitleRecordTime, recordersList[(int)SRPBMarkers.kPrepareBatchRendererGroupNodes].callCount / m_frameCount);

                    // The FPS value is truncated; for example 59 frames in 1.02 s gives 57.8,
                    // shown as 57.
                    m_statsLabel += string.Format("Global Main Loop: {0:F2}ms ({1} FPS)\n", GlobalMainLoopTime, (int)(m_frameCount / m_AccDeltaTime));

                    // The counters restart so the next window averages only its own frames; the
                    // label keeps its text until that window ends.
                    RazCounters();
                }
            }
        }

        /// <summary>
        /// Clears the window totals only; the recorders bound in Awake stay attached.
        /// </summary>
        void RazCounters() {
            m_AccDeltaTime = 0;
            m_frameCount = 0;
            for (int i = 0; i < recordersList.Length; i++) {
                recordersList[i].accTime = 0;
                recordersList[i].callCount = 0;
            }
        }

        /// <summary>
        /// Puts a placeholder in the label and starts a fresh averaging window.
        /// </summary>
        void ResetStats() {
            m_statsLabel = "Gathering data...";
            RazCounters();
        }
        bool enableSRPBatcherDebug;
        bool grassDisabled;
        bool fastGrassDisabled;
        void InitPostProcessDebugger(){}

        /// <summary>
        /// A null setting draws nothing. Otherwise the name is drawn with a button that flips the
        /// component's enabled flag.
        /// </summary>
        private void DrawObjectSettingsButton(string name, MonoBehaviour setting) {
            if (setting == null) {
                return;
            }

            ImGui.Text(name); ImGui.SameLine();

            if (setting.enabled && ImGui.Button("Disable")) {
                setting.enabled = false;
            }

            if (!setting.enabled && ImGui.Button("Enable")) {
                setting.enabled = true;
            }
        }

        /// <summary>
        /// Has two modes chosen by replacedMaterials: a revert button while an override is active,
        /// or the index input and replace buttons when none is.
        /// </summary>
        private void DrawMaterialOverride() {
            if (replacedMaterials != null) {

                if (ImGui.Button("Revert all Objects Materials")) {
                    // Renderers destroyed since the override compare equal to null and are
                    // skipped. Renderers created after it are not in the dictionary and keep their
                    // materials.
                    foreach (var r in replacedMaterials) {
                        if (r.Key != null)
                            r.Key.sharedMaterial = r.Value;
                    }
                    // Going back to null returns the panel to replace mode on the next draw.
                    replacedMaterials = null;
                }
            }
            else {
                ImGui.InputInt("Single Material Index", ref overrideMaterialIndex);
// The index is clamped to the range 0 to Count-1. For example, with 3 materials an input of 5
// becomes 2.
if (overrideMaterialIndex < 0) overrideMaterialIndex = 0;
                if (overrideMaterialIndex >= overrideMaterials.Count) overrideMaterialIndex = overrideMaterials.Count - 1;


                if (ImGui.Button($"Replace all Objects with Single Material ({overrideMaterials[overrideMaterialIndex]})")) {
                    replacedMaterials = new Dictionary<Renderer, Material>();
                    // FindObjectsOfType returns only active objects, so renderers on inactive
                    // GameObjects keep their materials and are not recorded.
                    foreach (var r in FindObjectsOfType<Renderer>()) {
                        replacedMaterials[r] = r.sharedMaterial;
                        r.sharedMaterial = overrideMaterials[overrideMaterialIndex];
                    }
                }

                if (ImGui.Button($"Replace all Objects with Single Material with Random Colors ({overrideMaterials[overrideMaterialIndex]})")) {
                    List<Material> createdMaterials = new List<Material>();
                    // Makes 500 copies of the chosen material, each with a random color. Each
                    // renderer picks one at random, so some renderers share a copy.
                    for (int i = 0; i < 500; i++) {
                        var mat = Instantiate(overrideMaterials[overrideMaterialIndex]);
                        mat.color = new Color(Random.value, Random.value, Random.value);
                        createdMaterials.Add(mat);
                    }

                    replacedMaterials = new Dictionary<Renderer, Material>();
                    foreach (var r in FindObjectsOfType<Renderer>()) {
                        replacedMaterials[r] = r.sharedMaterial;
                        r.sharedMaterial = createdMaterials[Random.Range(0, createdMaterials.Count)];
                    }
                }

                // Picks from the whole overrideMaterials list for each renderer and ignores the
                // chosen index.
                if (ImGui.Button($"Replace all Objects with Random Lit Materials")) {
                    replacedMaterials = new Dictionary<Renderer, Material>();
                    foreach (var r in FindObjectsOfType<Renderer>()) {
                        replacedMaterials[r] = r.sharedMaterial;
                        r.sharedMaterial = overrideMaterials[Random.Range(0, overrideMaterials.Count)];
                    }
                }
            }
        }

        /// <summary>
        /// Counts root plus all its descendants by recursion. With onlyActive, an inactive object
        /// returns 0 for its whole subtree. Example: a root with one active child and one inactive
        /// child that has 3 children gives 6 for all and 2 for active.
        /// </summary>
        private int GetTransformCount(Transform root, bool onlyActive) {
            if (onlyActive) {
                if (!root.gameObject.activeInHierarchy) {
                    return 0;
                }
            }

            int count = 1;
            foreach (Transform c in root) {
                count += GetTransformCount(c, onlyActive);
            }
            return count;
        }

        /// <summary>
        /// ImGui immediate mode: this runs every time the tab is drawn, and a button's action runs
        /// in the same call in which it is clicked. Most toggles draw one of two buttons, chosen by
        /// the current state.
        /// </summary>
        void Draw(bool lostFocus) {
            // The node's open state also turns on stat gathering in Update. TreePop is called only
            // when the node is open, as ImGui requires.
            enableSRPBatcherDebug = ImGui.TreeNode("SRP Batcher");
            if (enableSRPBatcherDebug) {
                ImGui.Text(m_statsLabel);

                ImGui.TreePop();
            }

            // The cast assumes the active pipeline asset is URP; the batcher switch is changed on
            // that asset.
            var pipelineAsset = (UniversalRenderPipelineAsset) GraphicsSettings.renderPipelineAsset;
            if (pipelineAsset.useSRPBatcher && ImGui.Button("Disable SRP")) {
                pipelineAsset.useSRPBatcher = false;
            } else if (!pipelineAsset.useSRPBatcher && ImGui.Button("Enable SRP")) {
                pipelineAsset.useSRPBatcher = true;
            }

            int loadedSceneCount = SceneManager.sceneCount;
            ImGui.Text("Loaded Scene Count: " + loadedSceneCount);

            if (ImGui.TreeNode("Material Override")) {
                DrawMaterialOverride();
                ImGui.TreePop();
            }
            if (ImGui.TreeNode("Object Counts")) {

                int transformCount = 0;
                int transformCountActive = 0;
                int rootCount = 0;
                int rootCountActive = 0;

                // Walks every loaded scene's full hierarchy twice. It is recomputed on each draw
                // while the node is open, so the cost grows with object count.
                for (int s = 0; s < SceneManager.sceneCount; s++) {
                    Scene scene = SceneManager.GetSceneAt(s);
                    foreach (var root in scene.GetRootGameObjects()) {
                        if (root.gameObject.activeInHierarchy) {
                            rootCountActive++;
                        }
                        rootCount++;
                        transformCountActive += GetTransformCount(root.transform, true);
                        transformCount += GetTransformCount(root.transform, false);
                    }
                }

                ImGui.Text("Active Roots: " + rootCountActive);
                ImGui.Text("Active Transforms: " + transformCountActive);

                ImGui.Text("All Roots:" + rootCount);
                ImGui.Text("All Transforms: " + transformCount);

                ImGui.TreePop();
            }

            // Counts enabled Light components on active objects, since FindObjectsOfType skips
            // inactive ones.
            int lightCount = FindObjectsOfType(typeof(Light)).Where((li) => {
                return (li as Light).enabled;
            }).ToList().Count;

            ImGui.Text("Active Light Count: " + lightCount);
            // This deactivates each light's whole GameObject, so other components on it stop too.
            // Once the list is filled, the Enable button shows instead.
            if (debugDisabledLights.Count == 0 && ImGui.Button("Disable Lights")) {
                foreach (Light l in FindObjectsOfType(typeof(Light))) {
                    if (l == null) continue;
                        debugDisabledLights.Add(l);
                        l.gameObject.SetActive(false);
                }
            } if (debugDisabledLights.Count > 0 && ImGui.Button("Enable Lights")) {

                foreach (Light l in debugDisabledLights) {
                    if (l == null) continue;
                    l.gameObject.SetActive(true);
                }
                // A new empty list brings back the Disable button.
                debugDisabledLights = new List<Light>();
            }
            // Sets the static flag and also broadcasts a message so listeners can switch their
            // debug mode.
            if (GarratoLight.EnableDebug && ImGui.Button("Disable Light Debugger")) {
                GarratoLight.EnableDebug = false;
                MessagingSystem.SendLegacyMessage(new GarratoLight.SetLightDebugModeMessage() { IsEnabled = false });
            } else if (!GarratoLight.EnableDebug && ImGui.Button("Enable Light Debugger")) {
                GarratoLight.EnableDebug = true;
                MessagingSystem.SendLegacyMessage(new GarratoLight.SetLightDebugModeMessage() { IsEnabled = true });
            }

            // Changes occlusion culling on whichever camera CameraManager.CurrentCamera returns at
            // that moment.
            if (CameraManager.CurrentCamera.useOcclusionCulling && ImGui.Button("Disable Occlusion Culling")) {
                CameraManager.CurrentCamera.useOcclusionCulling = false;
            } else if (!CameraManager.CurrentCamera.useOcclusionCulling && ImGui.Button("Enable Occlusion Culling")) {
                CameraManager.CurrentCamera.useOcclusionCulling = true;
            }

            // Post-processing is toggled on the current camera's URP per-camera data, not on the
            // volumes themselves.
            UniversalAdditionalCameraData cameraOpts = CameraManager.CurrentCamera.GetUniversalAdditionalCameraData();
            if (cameraOpts.renderPostProcessing && ImGui.Button("Disable Post Processing Volumes")) {
                cameraOpts.renderPostProcessing = false;
            }
            else if (!cameraOpts.renderPostProcessing && ImGui.Button("Enable Post Processing Volumes")) {
                cameraOpts.renderPostProcessing = true;
            }

            // This section is shown only if a FoliageTreeRenderer was found in OnEnable.
            if(foliageRenderer != null) {
                ImGui.Text("Foliage");
                ImGui.Indent();

                int activeT = foliageRenderer.activeThreads.Count;
                ImGui.Text("Active Threads: " + activeT);

                // Disabling stores the renderer so the enable branch can call EnableRendering on
                // it and clear the field.
                if (debugDisabledTreeRenderer == null && ImGui.Button("Disable Foliage")) {
                    debugDisabledTreeRenderer = foliageRenderer;
                    debugDisabledTreeRenderer.DisableRendering();
                }
                else if (debugDisabledTreeRenderer != null && ImGui.Button("Enable Foliage")) {
                     if (debugDisabledTreeRenderer != null) {
                        debugDisabledTreeRenderer.EnableRendering();
                    }
                    debugDisabledTreeRenderer = null;
                }

                    // The remaining foliage controls are shown only while that component is active
                    // and enabled.
                    if (foliageRenderer.isActiveAndEnabled) {
                        foliageRenderer.DrawDearDebugger();

                        // InputFloat returns true only on an edit. The new multiplier is pushed,
                        // then assets and active cells are refreshed so it takes effect.
                        if (ImGui.InputFloat("Render Distance Multiplier", ref foliageRendererDistMult)) {
                            foliageRenderer.debugDistanceMultiplier = foliageRendererDistMult;
                            foliageRenderer.UpdateFoliageAssets();
                            foliageRenderer.UpdateActiveCells();
                        }
                        // The same enable and disable methods handle both modes: true is the
                        // regular debug material and false is the impostor one.
                        if (!foliageRenderer.enableDebugMaterial && ImGui.Button("Enable Debug Material")) {
                            foliageRenderer.EnableDebugMaterialRender(true);
                        }
                        if (foliageRenderer.enableDebugMaterial && ImGui.Button("Disable Debug Material")) {
                            foliageRenderer.DisableDebugMaterialRender(true);
                        }

                        if (!foliageRenderer.enableDebugImpostorMaterial && ImGui.Button("Enable Impostor Debug Material")) {
                            foliageRenderer.EnableDebugMaterialRender(false);
                        }
                        if (foliageRenderer.enableDebugImpostorMaterial && ImGui.Button("Disable Impostor Debug Material")) {
                            foliageRenderer.DisableDebugMaterialRender(false);
                        }


                        if (foliageRenderer.enableDebugMaterial || foliageRenderer.enableDebugImpostorMaterial) {
                            var val = foliageRenderer.debugMaterialIndex;
                            // The edited index is clamped to the range 0 to Count-1 before use.
                            // With 4 debug materials, 7 becomes 3 and -2 becomes 0.
                            if (ImGui.InputInt("Debug Index", ref val)) {
                                if (val >= foliageRenderer.debugMaterials.Count) val = foliageRenderer.debugMaterials.Count - 1;
                                if (val < 0) val = 0;
                                foliageRenderer.debugMaterialIndex = val;
                                foliageRenderer.UpdateFoliageAssets();
                            }
                        }

                        if (!foliageRenderer.enableDebugGameObject && ImGui.Button("Enable Debug Mesh")) {
                            foliageRenderer.EnableDebugMeshRender();
                        }
                        if (foliageRenderer.enableDebugGameObject && ImGui.Button("Disableo Debug Mesh")) {
                            foliageRenderer.DisableDebugMeshRender();
                        }
                        // The shadow buffer flag is set directly, with no refresh call.
                        if (!foliageRenderer.enableShadowBuffer && ImGui.Button("Enable Shadow Buffer")) {
                            foliageRenderer.enableShadowBuffer = true;
                        }
                        if (foliageRenderer.enableShadowBuffer && ImGui.Button("Disable Shadow Buffer")) {
                             foliageRenderer.enableShadowBuffer = false;
                        }
                    }
                ImGui.Unindent();
            }

            // The player and already-inactive characters are skipped, so Enable reactivates only
            // NPCs this button turned off.
            if (debugDisabledCharacters.Count == 0 && ImGui.Button("Disable NPC's")) {
                foreach (CharacterBase l in FindObjectsOfType(typeof(CharacterBase))) {
                    if (l == null || l == PlayerCharacter.instance || !l.gameObject.activeInHierarchy) continue;
                    debugDisabledCharacters.Add(l);
                    l.gameObject.SetActive(false);
                }
            } else if (debugDisabledCharacters.Count > 0 && ImGui.Button("Enable NPC's")) {
                foreach (CharacterBase c in debugDisabledCharacters) {
                    if (c == null) continue;
                    c.gameObject.SetActive(true);
                }
                debugDisabledCharacters = new List<CharacterBase>();
            }
            // GRendering.GrassEnabled is a global switch for grass, not tied to one terrain.
            if (GRendering.GrassEnabled && ImGui.Button("Disable Grass")) {
                GRendering.GrassEnabled = false;
            } else if (!GRendering.GrassEnabled && ImGui.Button("Enable Grass")) {
                GRendering.GrassEnabled = true;
            }

            if (GRendering.GrassEnabled) {
                     // Adds up the grass instances of every terrain chunk so the label shows
                     // instances rendered out of the total. The chunks are searched for on each
                     // draw.
                     var terrains = FindObjectsOfType<PolarisTerrainChunk>();
                int fullCount = 0;
                    foreach (var terrain in terrains) {
                        fullCount += terrain.Terrain.TerrainData.Foliage.GrassInstanceCount;
                    }

              ImGui.Text($"Grass Count: {GGrassRenderer.InstanceCount}/{fullCount}");
              ImGui.Text($"Grass Passes: {GGrassRenderer.PassCount}");

            }
            // Only the renderer is disabled, so particle systems keep simulating but are not
            // drawn. Renderers that are already off are skipped and are not turned on later.
            if(debugDisabledParticles.Count == 0 && ImGui.Button("Disable Particles")) {
                foreach (ParticleSystemRenderer r in FindObjectsOfType(typeof(ParticleSystemRenderer))) {
                    if (r == null || !r.enabled) continue;
                    debugDisabledParticles.Add(r);
                    r.enabled = false;
                }
            } else if(debugDisabledParticles.Count > 0 && ImGui.Button("Enable Particles")) {
                
                foreach (ParticleSystemRenderer r in debugDisabledParticles) {
                    if (r == null) continue;
                    r.enabled = true;
                       }
                debugDisabledParticles = new List<ParticleSystemRenderer>();
            }

            // Gathers every MeshRenderer under each GStylizedTerrain, including ones on child
            // objects.
            if (debugDisabledTerrain.Count == 0 && ImGui.Button("Disable Terrain")) {
                foreach (GStylizedTerrain r in FindObjectsOfType(typeof(GStylizedTerrain))) {
                    if (r == null) continue;

                    var meshRens = r.gameObject.GetComponentsInChildren<MeshRenderer>();
                    foreach (var meshRen in meshRens) {
                        meshRen.enabled = false;
                        debugDisabledTerrain.Add(meshRen);
                    }
                }
            } else if(debugDisabledTerrain.Count > 0 && ImGui.Button("Enable Terrain")) {
                foreach (MeshRenderer r in debugDisabledTerrain) {
                    if (r == null) continue;
                    r.enabled = true;
                }

                debugDisabledTerrain = new List<MeshRenderer>();
            }
            
            // Deactivates the parent of each WaterVolume, so every volume needs a parent. A parent
            // shared by several volumes is added once per volume.
            if(disabledWaters.Count == 0 && ImGui.Button("Disable Water")) {
                foreach (WaterVolume r in FindObjectsOfType(typeof(WaterVolume))) {
                    if (r == null) continue;

                    disabledWaters.Add(r.transform.parent.gameObject);
                    r.transform.parent.gameObject.SetActive(false);
                }
            } else if(disabledWaters.Count > 0 && ImGui.Button("Enable Water")) {
                foreach (GameObject r in disabledWaters) {
                    if (r == null) continue;
                   r.SetActive(true);
                }

                disabledWaters = new List<GameObject>();
            }
            
            // UpdateCullingMask(true) restores light layer culling and false turns it off, for
            // every GarratoLight found on active objects.
            if (cullingDisabled && ImGui.Button("Enable Light Layer Culling")) {
                var lights = FindObjectsOfType<GarratoLight>();
                foreach (var l in lights) {
                    l.UpdateCullingMask(true);
                }

                cullingDisabled = false;
            }
            else if (!cullingDisabled && ImGui.Button("Disable Light Layer Culling")) {
                var lights = FindObjectsOfType<GarratoLight>();
                foreach (var l in lights) {
                    l.UpdateCullingMask(false);
                }

                cullingDisabled = true;
            }
        }

        /// <summary>
        /// Same pattern as DrawObjectSettingsButton, but the name goes in the button label. A null
        /// behavior draws nothing.
        /// </summary>
        void ShowPostProcessEnabler(MonoBehaviour behavior, string name) {
            if (behavior == null) return;

            if (behavior.enabled && ImGui.Button("Disable " + name)) {
                behavior.enabled = false;
            } if (!behavior.enabled && ImGui.Button("Enable " + name)) {
                behavior.enabled = true;
            }
        }
    }
}
