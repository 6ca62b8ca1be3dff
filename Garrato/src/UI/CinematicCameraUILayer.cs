/*
 * Runs an in-game ImGui tool that plays scripted camera moves and can record them: gliding along a
 * Cinemachine smooth path built from saved waypoints, moving in a straight line along a chosen
 * direction, or circling a pivot point. OnEnable builds the path, a virtual camera with a tracked
 * dolly, a look-at tracker and an ImGui host, then hooks OnLayout and OnCameraChange. Start
 * registers UpdateLoop with CoroutineManager. StartPlay records the camera's state and sets
 * `playing`. UpdateLoop then advances the move each frame on unscaled time and handles the start
 * delay, end delay, looping and stopping. StopPlay removes the brain and puts the camera back.
 * While nothing plays, the Gizmos coroutine draws a preview of the set-up move.
 */
using Garrato.Utility;
using Cinemachine;
using Drawing;
using FFmpegOut;
using ImGuiNET;
using ImGuiNET.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Garrato.Utilities.GameplayRecorder;

namespace Garrato.UI
{
    public class CinematicCameraUILayer : MonoBehaviour
    {
        private enum Mode
        {
            WayPoint,
            MoveDirection,
            MoveRotation
        }

        /// <summary>
        /// Added by the "Add Point" button; UpdatePathWaypointList copies only `position` into the
        /// Cinemachine path.
        /// </summary>
        private struct WayPoint
        {
            public Vector3 position;
            public Vector3 rotation;
            public float roll;
        }

        /// <summary>
        /// The combo box indexes this with (int)mode, so the entries must stay in the same order as
        /// the Mode enum.
        /// </summary>
        private string[] modeNames = new string[] { "Waypoint", "Move Direction", "Rotation Around Point" };

        [Header("Settings")]
        [SerializeField] private Garrato.Utilities.GameplayRecorderTools recorderTools = new();

        /// <summary>
        /// Source list for the path. path.m_Waypoints is rebuilt from it by UpdatePathWaypointList
        /// after every edit, so both share indices; the UI lists rows from the path array but
        /// removes from this list by the same index.
        /// </summary>
        private List<WayPoint> waypoints = new();
        /// <summary>
        /// When true, StartPlay takes startPosition and startRotation from the current camera. When
        /// false, the values typed in the UI are used. It also changes which preview Gizmos draws.
        /// </summary>
        private bool autoTransform = true;
        /// <summary>
        /// Seconds that a MoveDirection pass lasts, counted after the start delay.
        /// </summary>
        private float moveDirectionTime = 2f;
        /// <summary>
        /// Seconds that a MoveRotation pass lasts, counted after the start delay.
        /// </summary>
        private float rotationTime = 2f;
        /// <summary>
        /// Its unit depends on the mode. In WayPoint mode it is path position per second, added to
        /// playPathAmount. In MoveDirection mode it scales moveDirection per second. In
        /// MoveRotation mode it is the sideways distance per second.
        /// </summary>
        private float moveSpeed = 0.5f;

        private Mode mode = Mode.MoveDirection;

        /// <summary>
        /// -1 means the end of the pass has not been reached yet. Otherwise it holds the unscaled
        /// time at which the end was first seen, and the end delay is measured from it.
        /// </summary>
        private float endTime = -1;

        /// <summary>
        /// Edited by GameplayRecorder.DrawSettingsImGUI and passed to EnableCapture when a recorded
        /// play starts.
        /// </summary>
        private RecordingSettings recorderSettings = new();

        /// <summary>
        /// Indexed by (int)rotationMode in the combo box, so its order must match RotationMode.
        /// </summary>
        private string[] rotationModeNames = new string[] { "Track", "TrackNoRot" };

        private enum RotationMode
        {
            Track,
            TrackNoRot,
        }

        [Header("IMGUI Settings")]

        [SerializeField] private ShaderResourcesAsset shaders;
        [SerializeField] private StyleAsset style;
        [SerializeField] private CursorShapesAsset cursorShapes;
        [SerializeField] private RenderImGuiFeature renderFeature;

        /// <summary>
        /// A new host is created on every OnEnable and destroyed in OnDisable.
        /// </summary>
        private DearImGui imGUI;

        /// <summary>
        /// Handle used to stop the preview coroutine. OnEnable starts one only when this is null,
        /// so the handle must be cleared whenever the coroutine is stopped.
        /// </summary>
        private Coroutine drawGizmosCoroutine;

        private CinemachineSmoothPath path;
        private CinemachineVirtualCamera virtualCamera;

        /// <summary>
        /// Body component of the virtual camera. Its m_PathPosition is set from playPathAmount each
        /// WayPoint frame.
        /// </summary>
        private CinemachineTrackedDolly trackedDolly;
        /// <summary>
        /// Added to the current camera when a WayPoint play starts, so that camera follows the
        /// virtual camera. StopPlay destroys it.
        /// </summary>
        private CinemachineBrain brain;

        /// <summary>
        /// Aim component, added only when a WayPoint play starts in TrackNoRot mode.
        /// </summary>
        private CinemachineHardLookAt hardLookAt;

        /// <summary>
        /// Progress of the current pass. In WayPoint mode it is compared with the last waypoint
        /// index, so 3 waypoints end once it passes 2.
        /// </summary>
        private float playPathAmount = 0;

        private RotationMode rotationMode = RotationMode.Track;

        private float pitchDamping = 0;
        private float yawDamping = 0;

        private Vector3 startPosition;
        private Vector3 moveDirection;
        /// <summary>
        /// Euler angles in degrees, turned back into a rotation with Quaternion.Euler.
        /// </summary>
        private Vector3 startRotation;

        private Vector3 pivotPosition;

        private float endDelay = 0;
        private float startDelay = 0;

        private bool enableRecording = false;
        private bool loop = false;

        private bool playing = false;

        /// <summary>
        /// Captured in StartPlay and written back to the camera by StopPlay.
        /// </summary>
        private Vector3 oldCameraPosition;

        /// <summary>
        /// Unscaled time at which the pass started or last looped. The start delay and the pass
        /// length are both measured from it.
        /// </summary>
        private float startTime;

        /// <summary>
        /// Replaced by a new dictionary on every StartPlay, then handed to
        /// GameplayRecorderTools.Update on each moving frame.
        /// </summary>
        private Dictionary<string, object> instanceData;

        /// <summary>
        /// Copied into the virtual camera lens so the field of view doesn't change when the brain
        /// takes over.
        /// </summary>
        private float oldFOV;
        /// <summary>
        /// The camera's forward direction times 2, captured at start. TrackNoRot uses it as the
        /// tracker offset, and MoveDirection uses it as a fixed look direction.
        /// </summary>
        private Vector3 oldLookDirection;

        /// <summary>
        /// Set only when a recorded play starts. StopPlay and OnDisable stop capture on it.
        /// </summary>
        private Camera recordingCamera;

        private GameObject virtualObject;
        private GameObject pathObject;
        /// <summary>
        /// LookAt target used in TrackNoRot mode.
        /// </summary>
        private Transform selfTracker;

        private void Start()
        {
            // Seeds the start pose so previews and manual fields have values before the first
            // play.
            startPosition = CameraManager.CurrentCamera.transform.position;
            startRotation = CameraManager.CurrentCamera.transform.rotation.eulerAngles;

            // Registered once here and removed only in OnDestroy. UpdateLoop therefore keeps being
            // called while the component is disabled, and its `playing` check is what stops it
            // from doing anything.
            CoroutineManager.RegisterUpdateLoop(UpdateLoop);
        }

        /// <summary>
        /// Clearing the handle after stopping lets the next OnEnable start the preview coroutine
        /// again.
        /// </summary>
        public void DisableFreeCamera()
        {
            CoroutineManager.StopACoroutine(drawGizmosCoroutine);
            drawGizmosCoroutine = null;
        }

        private void OnEnable()
        {
            // Create the path if we don't have one
            if (path == null)
            {
                // The path and virtual camera objects are built once and survive disable and
                // re-enable; OnDestroy removes them.
                pathObject = new GameObject();
                pathObject.name = "Smooth Path";
                pathObject.transform.position = Vector3.zero;

                path = pathObject.AddComponent<CinemachineSmoothPath>();

                // An empty array, so the Length checks in Gizmos, OnLayout and UpdateLoop work
                // before any point is added.
                path.m_Waypoints = new CinemachineSmoothPath.Waypoint[0];
            }

            if (virtualCamera == null)
            {
                virtualObject = new GameObject();
                virtualObject.name = "Virtual Camera";
                virtualObject.transform.position = Vector3.zero;

                // Create the camera
                virtualCamera = virtualObject.AddComponent<CinemachineVirtualCamera>();

                // Create a dolly cart along it and assign it a path
                trackedDolly = virtualCamera.AddCinemachineComponent<CinemachineTrackedDolly>();
                trackedDolly.m_Path = path;
                trackedDolly.m_CameraUp = CinemachineTrackedDolly.CameraUpMode.PathNoRoll;
            }

            // Create a target to track
            if (selfTracker == null)
            {
                GameObject tracker = new GameObject();
                tracker.name = "Self Tracker";
                selfTracker = tracker.transform;
            }

            // Create new Dear IMGUI GameObject
            GameObject imGUIGameObject = new GameObject();
            imGUIGameObject.transform.parent = transform;
            // The host stays inactive so DearImGui's Awake and OnEnable run only at activation,
            // after its assets, defaults, render feature and camera are assigned.
            imGUIGameObject.SetActive(false);
            imGUI = imGUIGameObject.AddComponent<DearImGui>();
            // Assign custom shaders, style and cursors
            imGUI.SetAssetCustomization(shaders, style, cursorShapes);
            // Assign sensible defaults (font, style, cursors, shader properties)
            imGUI.SetDefaults();
            // Assign render feature that draws the ImGui for cameras
            imGUI._renderFeature = renderFeature;

            // Gives the ImGui host its camera before it is activated.
            OnCameraChange();

            imGUIGameObject.SetActive(true);

            // These subscriptions are paired with the removals in OnDisable, so each enable adds
            // exactly one handler.
            CameraManager.OnCameraChange += OnCameraChange;
            ImGuiUn.Layout += OnLayout;

            // OnDisable doesn't stop the preview coroutine. This check keeps re-enabling from
            // starting a second copy.
            if (drawGizmosCoroutine == null)
            {
                drawGizmosCoroutine = CoroutineManager.RunExternalCoroutine(Gizmos());
            }
        }

        private void OnDestroy()
        {
            if (pathObject)
            {
                Destroy(pathObject);
            }
            if (virtualObject)
            {
                Destroy(virtualObject);
            }

            // Stops the preview coroutine and removes the update loop registered in Start.
            CoroutineManager.StopACoroutine(drawGizmosCoroutine);

            CoroutineManager.UnregisterUpdateLoop(UpdateLoop);
        }

        private void OnDisable()
        {
            // The host is rebuilt by the next OnEnable.
            Destroy(imGUI.gameObject);

            if (recordingCamera != null)
            {
                Garrato.Utilities.GameplayRecorder.StopCapture(recordingCamera);
            }

            CameraManager.OnCameraChange -= OnCameraChange;
            ImGuiUn.Layout -= OnLayout;
        }

        private void UpdateLoop()
        {
            // Does nothing when not playing
            if (!playing)
                return;

            // Waits out the start delay before playPathAmount moves. Example: startDelay 1 and
            // startTime 10 give motion from t = 11 on.
            if (startDelay > Time.unscaledTime - startTime)
                return;

            // Example: with speed 0.5 at 60 fps, about 0.0083 is added per frame, so 2 waypoints
            // (range 0 to 1) take 2 seconds.
            playPathAmount += moveSpeed * Time.unscaledDeltaTime;

            // When stopping the path
            if ((mode == Mode.WayPoint && (playPathAmount > path.m_Waypoints.Length - 1)) ||
                (mode == Mode.MoveDirection && moveDirectionTime < Time.unscaledTime - (startTime + startDelay)) ||
                (mode == Mode.MoveRotation && rotationTime < Time.unscaledTime - (startTime + startDelay)))
            {
                // Stops the path
                if (endDelay > 0)
                {
                    // First time setting endtime
                    if (endTime == -1)
                    {
                        // Runs only on the first frame past the end. Later frames keep this value,
                        // so the end delay counts from here.
                        endTime = Time.unscaledTime;
                    }

                    // Stops after time has passed
                    if (endTime + endDelay <= Time.unscaledTime)
                    {
                        // Recording wins over looping, so a recorded play always ends after a
                        // single pass.
                        if (enableRecording)
                        {
                            StopPlay();
                        }
                        else if (loop)
                        {
                            endTime = -1;
                            startTime = Time.unscaledTime;
                            // Resetting these three values starts a new pass. The code then falls
                            // through, so the new pass is applied in this same frame.
                            playPathAmount = 0;       
                            
                            // MoveDirection adds to the camera's position every frame, so without
                            // this reset each loop would start where the last one ended.
                            if (mode == Mode.MoveDirection)
                            {
                                CameraManager.CurrentCamera.transform.position = startPosition;
                            }
                        }
                        else
                        {
                            StopPlay();
                        }
                    }
                    else
                    {
                        // Leaves before the motion and tool updates, so the camera holds its final
                        // pose during the end delay.
                        return;
                    }
                }
                else
                {
                    // With no end delay, the first frame past the end already stops or loops.
                    if(enableRecording)
                    {
                        StopPlay();
                    }
                    else if (loop)
                    {
                        endTime = -1;
                        startTime = Time.unscaledTime;
                        playPathAmount = 0;

                        if (mode == Mode.MoveDirection)
                        {
                            CameraManager.CurrentCamera.transform.position = startPosition;
                        }
                    }
                    else
                    {
                        StopPlay();
                    }
                }
            }

            if (mode == Mode.WayPoint)
            {
                // The brain on the camera follows the virtual camera, which sits at this path
                // position.
                trackedDolly.m_PathPosition = playPathAmount;

                if (rotationMode == RotationMode.TrackNoRot)
                {
                    // Keeps the tracker at a fixed offset from the camera's point on the path, so
                    // the hard look-at holds the starting view direction. Example: a start forward
                    // of +Z puts the tracker 2 units along +Z from the path point, and the camera
                    // keeps facing +Z.
                    selfTracker.transform.position = path.EvaluatePosition(playPathAmount) + oldLookDirection;
                }
            }
            else if (mode == Mode.MoveDirection)
            {
                // moveDirection isn't normalised, so its length scales the speed. The rotation is
                // forced to the look direction captured at start.
                CameraManager.CurrentCamera.transform.position += Time.unscaledDeltaTime * moveDirection * moveSpeed;
                CameraManager.CurrentCamera.transform.rotation = Quaternion.LookRotation(oldLookDirection);
            }
            else if (mode == Mode.MoveRotation)
            {
                CameraManager.CurrentCamera.transform.LookAt(pivotPosition);
                // Re-aims at the pivot, then steps along the camera's local right. Repeating this
                // each frame makes the camera circle the pivot. Each step is a straight chord, so
                // the distance to the pivot grows slightly on every step.
                CameraManager.CurrentCamera.transform.Translate(Vector3.right * Time.unscaledDeltaTime * moveSpeed);
            }

            // Update recording tools.
            Garrato.Utilities.GameplayRecorderTools.Update(recorderTools, instanceData);
        }

        /// <summary>
        /// Runs until stopped and draws again every frame after `yield return null`. Nothing is
        /// drawn while playing.
        /// </summary>
        private IEnumerator Gizmos()
        {
            while (true)
            {
                if (playing)
                {
                    yield return null;
                    continue;
                }

                if (mode == Mode.WayPoint)
                {
                    for (int i = 0; i < path.m_Waypoints.Length; i++)
                    {
                        Vector3 point = path.m_Waypoints[i].position;
                        Draw.WireSphere(point, 0.25f, i == 0 ? Color.green : Color.red);

                        // Redraws the whole curve on each pass of the waypoint loop.
                        DrawPath();

                        if (i == 0)
                        {
                            if (path.m_Waypoints.Length == 1)
                            {
                                DrawCameraGizmo(point, Vector3.forward, Color.white);
                            }
                            else
                            {
                                // With two or more points, the first point's camera marker points
                                // away from the second waypoint; with one point it faces world
                                // forward.
                                DrawCameraGizmo(point, (point - path.m_Waypoints[1].position).normalized, Color.white);
                            }
                        }
                    }
                }
                else if (mode == Mode.MoveDirection)
                {
                    // The line runs from the start to the expected end point. Example: direction
                    // (1,0,0), speed 0.5 and time 2 put the end 1 unit along +X.
                    if (!autoTransform)
                    {
                        Vector3 start = startPosition;
                        Vector3 end = startPosition + moveDirection * moveSpeed * moveDirectionTime;

                        DrawCameraGizmo(startPosition, Quaternion.Euler(startRotation) * Vector3.forward, Color.white);

                        Draw.WireSphere(start, 0.25f, Color.green);
                        Draw.WireSphere(end, 0.25f, Color.red);

                        Draw.Line(start, end, Color.white);
                    }
                }
                else if (mode == Mode.MoveRotation)
                {
                    if (autoTransform)
                    {
                        Draw.WireSphere(pivotPosition, 0.25f, Color.blue);
                        // With autoTransform on, play starts from the camera's current spot, so
                        // the circle passes through it. CircleXZ is flat, but its radius is the
                        // full 3D distance to the pivot.
                        Draw.CircleXZ(pivotPosition, Vector3.Distance(CameraManager.CurrentCamera.transform.position, pivotPosition), Color.grey);
                    }
                    else
                    {
                        DrawCameraGizmo(startPosition, Quaternion.Euler(startRotation) * Vector3.forward, Color.white);
                        Draw.WireSphere(startPosition, 0.25f, Color.green);
                        Draw.WireSphere(pivotPosition, 0.25f, Color.blue);
                        Draw.CircleXZ(pivotPosition, Vector3.Distance(startPosition, pivotPosition), Color.grey);
                    }
                }

                yield return null;

            }
        }

        private void DrawPath()
        {
            // Step size in path units. Example: m_Resolution 4 gives a step of 0.25, sampling
            // 0.25, 0.5, 0.75 and 1 on a 0 to 1 path. The half-step margin on the loop bound keeps
            // the last sample at MaxPos despite float drift.
            var resolution = (float)1 / path.m_Resolution;

            Vector3 lastPos = path.EvaluatePosition(path.MinPos);
            for (float j = path.MinPos + resolution; j <= path.MaxPos + resolution / 2.0f; j += resolution)
            {
                Vector3 current = path.EvaluatePosition(j);
                Draw.Line(lastPos, current);
                lastPos = current;
            }
        }

        /// <summary>
        /// Draws two rectangles, one 2 × 1 at the position and one 4 × 2 one unit along the
        /// direction, which together suggest a view frustum.
        /// </summary>
        private void DrawCameraGizmo(Vector3 position, Vector3 direction, Color color)
        {
            float scale = 2f;
            float forwardScale = 4f;
            float aspect = 0.5f;
            float offset = 1f;

            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

            Draw.WirePlane(position, rotation, new Vector2(scale, scale * aspect), color);
            Draw.WirePlane(position + direction * offset, rotation, new Vector2(forwardScale, forwardScale * aspect), color);
        }

        private void OnCameraChange()
        {
            // While a recorded play runs, the ImGui host keeps its old camera and is not moved to
            // the new one.
            if (!enableRecording || !playing)
            {
                imGUI.SetCamera(CameraManager.CurrentCamera);
            }
        }



        /// <summary>
        /// Order matters here: the start pose is read first, the timers are reset, each mode places
        /// the camera, and capture starts last on the camera already in place.
        /// </summary>
        private void StartPlay()
        {
            // Get camera start position.

            if (autoTransform)
            {
                startPosition = CameraManager.CurrentCamera.transform.position;
                startRotation = CameraManager.CurrentCamera.transform.rotation.eulerAngles;
            }

            instanceData = new Dictionary<string, object>();

            playing = true; // Set's the state of the layer to playing. 
            playPathAmount = 0;


            endTime = -1;
            startTime = Time.unscaledTime;


            oldFOV = CameraManager.CurrentCamera.fieldOfView;
            // The lens takes the live camera's FOV before the brain starts driving it.
            virtualCamera.m_Lens.FieldOfView = oldFOV;

            if (mode == Mode.WayPoint)
            {
                oldCameraPosition = CameraManager.CurrentCamera.transform.position;
                trackedDolly.m_PathPosition = 0;
                // Damping values come straight from the UI fields.
                trackedDolly.m_PitchDamping = pitchDamping;
                trackedDolly.m_YawDamping = yawDamping;

                if (rotationMode == RotationMode.TrackNoRot)
                {
                    // The look offset is 2 units along the current forward, and selfTracker is
                    // moved each frame in UpdateLoop.
                    oldLookDirection = CameraManager.CurrentCamera.transform.forward * 2;
                    virtualCamera.m_LookAt = selfTracker.transform;
                    hardLookAt = virtualCamera.AddCinemachineComponent<CinemachineHardLookAt>();
                }
                else
                {
                    if (hardLookAt != null)
                    {
                        // Removes the look-at from an earlier TrackNoRot play so Track mode runs
                        // without it.
                        Destroy(hardLookAt);
                    }
                }

                // The brain is added on every WayPoint play and removed in StopPlay.
                brain = CameraManager.CurrentCamera.gameObject.AddComponent<CinemachineBrain>();
            }
            else if (mode == Mode.MoveDirection)
            {
                // The look direction comes from startRotation, and UpdateLoop forces it back each
                // frame.
                oldLookDirection = Quaternion.Euler(startRotation) * Vector3.forward * 2;
                // Saved so StopPlay can put the camera back here.
                oldCameraPosition = CameraManager.CurrentCamera.transform.position;

                CameraManager.CurrentCamera.transform.position = startPosition;
                CameraManager.CurrentCamera.transform.rotation = Quaternion.Euler(startRotation);


            }
            else if (mode == Mode.MoveRotation)
            {
                oldLookDirection = CameraManager.CurrentCamera.transform.forward * 2;
                oldCameraPosition = CameraManager.CurrentCamera.transform.position;

                // Moves the camera to the start pose before orbiting. With autoTransform on, that
                // pose is the one just read from the camera.
                CameraManager.CurrentCamera.transform.position = startPosition;
                CameraManager.CurrentCamera.transform.rotation = Quaternion.Euler(startRotation);
            }

            if (enableRecording)
            {
                recordingCamera = CameraManager.CurrentCamera;

                // The recorder and frame-rate controller handed back by EnableCapture are not
                // kept.
                Garrato.Utilities.GameplayRecorder.EnableCapture(recordingCamera, recorderSettings, out CameraCapture recorder, out FrameRateController fpsController);
            }
        }

        private void StopPlay()
        {
            if (brain != null)
            {
                // The brain is destroyed first, so it no longer drives the camera once its
                // position is reset below.
                Destroy(brain);
            }

            playing = false;

            if (recordingCamera != null)
            {
                Garrato.Utilities.GameplayRecorder.StopCapture(recordingCamera);
            }

            // Only the position saved in StartPlay is restored; the rotation keeps its last
            // playback value.
            CameraManager.CurrentCamera.transform.position = oldCameraPosition;
        }

        private void UpdatePathWaypointList()
        {
            // Rebuilds the whole array so it matches waypoints index for index. Only positions are
            // copied; the other waypoint fields keep their defaults.
            CinemachineSmoothPath.Waypoint[] finalArray = new CinemachineSmoothPath.Waypoint[waypoints.Count];

            for (int i = 0; i < waypoints.Count; i++)
            {
                finalArray[i] = new CinemachineSmoothPath.Waypoint();
                finalArray[i].position = waypoints[i].position;
            }

            path.m_Waypoints = finalArray;
        }

        private void OnLayout()
        {
            // Draws no window while a recorded play runs, so the recording can't be stopped from
            // the UI and ends through UpdateLoop.
            if (playing && enableRecording)
            {
                return;
            }

            ImGui.Begin("Cinematic Camera Toolkit");

            {
                ImGui.Indent();

                // Converts through int because the combo works with indices matching the Mode
                // enum's order.
                int currentModeIndex = (int)mode;
                ImGui.Combo("Movement Mode", ref currentModeIndex, modeNames, modeNames.Length);
                mode = (Mode)currentModeIndex;

                ImGui.Separator();

                ImGui.Text("Movement Settings");

                ImGui.Indent();

                if (mode == Mode.WayPoint)
                {
                    ImGui.Text("Points");

                    ImGui.Indent();

                    for (int i = 0; i < path.m_Waypoints.Length; i++)
                    {
                        ImGui.Text(path.m_Waypoints[i].position.ToString());
                        ImGui.SameLine();
                        // The "##" suffix gives each X button its own ImGui ID while the label
                        // shows only "X".
                        if (ImGui.Button("X" + "##" + "point.del." + i.ToString()))
                        {
                            waypoints.RemoveAt(i);
                            UpdatePathWaypointList();
                        }
                    }

                    ImGui.Unindent();

                    if (ImGui.Button("Add Point"))
                    {
                        WayPoint point = new WayPoint();
                        // Takes the current camera's position and rotation, but only the position
                        // reaches the path.
                        point.position = CameraManager.CurrentCamera.transform.position;
                        point.rotation = CameraManager.CurrentCamera.transform.rotation.eulerAngles;
                        waypoints.Add(point);

                        UpdatePathWaypointList();
                    }
                    ImGui.SameLine();
                    if (path.m_Waypoints.Length > 0)
                    {
                        if (ImGui.Button("Remove Point"))
                        {
                            // The last path index equals the last list index, because the path was
                            // built from the list.
                            waypoints.RemoveAt(path.m_Waypoints.Length - 1);
                            UpdatePathWaypointList();
                        }
                    }
                    ImGui.SameLine();
                    if (path.m_Waypoints.Length > 0)
                    {
                        if (ImGui.Button("Clear All"))
                        {
                            waypoints = new List<WayPoint>();
                            UpdatePathWaypointList();
                        }
                    }

                    ImGui.Separator();

                    int rotationModeIndex = (int)rotationMode;
                    ImGui.Combo("Rotation Mode", ref rotationModeIndex, rotationModeNames, rotationModeNames.Length);
                    rotationMode = (RotationMode)rotationModeIndex;


                    ImGui.InputFloat("Speed", ref moveSpeed);
                    ImGui.InputFloat("Pitch Damping", ref pitchDamping);
                    ImGui.InputFloat("Yaw Damping", ref yawDamping);

                    ImGui.Checkbox("Looped", ref loop);

                    ImGui.InputFloat("Start Delay", ref startDelay);
                    ImGui.InputFloat("End Delay", ref endDelay);
                }
                else if (mode == Mode.MoveDirection)
                {
                    // Unsafe.As views the Unity Vector3 as a System.Numerics.Vector3, so ImGui
                    // edits the field in place. This relies on both types being three floats in x,
                    // y, z order.
                    ImGui.DragFloat3("Direction", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref moveDirection));

                    if (ImGui.Button("Forward"))
                    {
                        // These buttons set moveDirection to one of the current camera's unit
                        // axes.
                        moveDirection = CameraManager.CurrentCamera.transform.forward;
                    }
                    ImGui.SameLine();
                    if (ImGui.Button("Back"))
                    {
                        moveDirection = -CameraManager.CurrentCamera.transform.forward;
                    }
                    ImGui.SameLine();
                    if (ImGui.Button("Left"))
                    {
                        moveDirection = -CameraManager.CurrentCamera.transform.right;
                    }
                    ImGui.SameLine();
                    if (ImGui.Button("Right"))
                    {
                        moveDirection = CameraManager.CurrentCamera.transform.right;
                    }
                    ImGui.SameLine();
                    if (ImGui.Button("Up"))
                    {
                        moveDirection = CameraManager.CurrentCamera.transform.up;
                    }
                    ImGui.SameLine();
                    if (ImGui.Button("Down"))
                    {
                        moveDirection = -CameraManager.CurrentCamera.transform.up;
                    }

                    if (!autoTransform)
                    {
                        ImGui.InputFloat3("Position", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref startPosition));
                        ImGui.InputFloat3("Rotation", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref startRotation));
                        if (ImGui.Button("Set To Current"))
                        {
                            startPosition = CameraManager.CurrentCamera.transform.position;
                            startRotation = CameraManager.CurrentCamera.transform.rotation.eulerAngles;
                        }
                    }

                    ImGui.InputFloat("Speed", ref moveSpeed);
                    ImGui.InputFloat("Time", ref moveDirectionTime);

                    ImGui.Checkbox("Looped", ref loop);

                    ImGui.InputFloat("Start Delay", ref startDelay);
                    ImGui.InputFloat("End Delay", ref endDelay);
                }
                else if (mode == Mode.MoveRotation)
                {
                    // The auto-transform checkbox appears only in this mode, but the value is used
                    // by every mode.
                    ImGui.Checkbox("Auto Transform", ref autoTransform);

                    if (!autoTransform)
                    {
                        ImGui.InputFloat3("Position", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref startPosition));

                        if (ImGui.Button("Set To Current"))
                        {
                            startPosition = CameraManager.CurrentCamera.transform.position;
                        }

                        ImGui.InputFloat3("Pivot Position", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref pivotPosition));

                        if (ImGui.Button("Set Pivot To Current"))
                        {
                            pivotPosition = CameraManager.CurrentCamera.transform.position;
                        }
                    }
                    else
                    {
                        ImGui.InputFloat3("Pivot Position", ref System.Runtime.CompilerServices.Unsafe.As<Vector3, System.Numerics.Vector3>(ref pivotPosition));

                        if (ImGui.Button("Set Pivot To Current"))
                        {
                            pivotPosition = CameraManager.CurrentCamera.transform.position;
                        }
                    }

                    ImGui.InputFloat("Speed", ref moveSpeed);
                    ImGui.InputFloat("Time", ref rotationTime);

                    ImGui.Checkbox("Looped", ref loop);

                    ImGui.InputFloat("Start Delay", ref startDelay);
                    ImGui.InputFloat("End Delay", ref endDelay);
                }

                ImGui.Unindent();

                ImGui.Text("Recording Settings");
                ImGui.Indent();
                // Turning this on swaps the PLAY button for RECORD and shows the capture settings.
                ImGui.Checkbox("Record", ref enableRecording);
                if(enableRecording)
                {
                    Garrato.Utilities.GameplayRecorder.DrawSettingsImGUI(recorderSettings);
                }
                ImGui.Unindent();

                ImGui.Separator();

                ImGui.Text("Tool Settings");
                ImGui.Indent();
                {
                    // Draw tool settings ui.
                    Garrato.Utilities.GameplayRecorderTools.DrawSettingsImGUI(recorderTools);
                }
                ImGui.Unindent();

                ImGui.Separator();

                // WayPoint mode needs at least one point to play. With exactly one, the pass ends
                // on the first moving frame, because playPathAmount passes 0 at once.
                if (mode != Mode.WayPoint || waypoints.Count > 0)
                {
                    // When idle, one of PLAY or RECORD shows, depending on the Record box; STOP
                    // shows only while playing.
                    if (!enableRecording && !playing)
                    {
                        if (ImGui.Button("PLAY"))
                        {
                            StartPlay();
                        }
                    }
                    if (enableRecording && !playing)
                    {
                        if (ImGui.Button("RECORD"))
                        {
                            StartPlay();
                        }
                    }

                    if (playing)
                    {
                        if (ImGui.Button("STOP"))
                        {
                            StopPlay();
                        }
                    }
                }

                ImGui.Unindent();
            }

            ImGui.End();
        }
    }
}
