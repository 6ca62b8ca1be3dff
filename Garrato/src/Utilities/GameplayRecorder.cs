/*
 * Attaches FFmpegOut's CameraCapture and a FrameRateController to a camera's GameObject,
 * configured from a RecordingSettings, and removes both in StopCapture. Components already on the
 * camera are reused and reconfigured, so calling EnableCapture again adds no second copies.
 * DrawSettingsImGUI edits a RecordingSettings in place through ImGui fields. The settings are read
 * only when EnableCapture runs.
 */
using System;
using FFmpegOut;
using ImGuiNET;
using UnityEngine;

namespace Garrato.Utilities
{
    /// <summary>
    /// Records a camera's output to a video file through FFmpegOut: EnableCapture attaches the
    /// capture and a frame rate controller to the camera, StopCapture removes them, which finishes
    /// the file.
    /// </summary>
    public static class GameplayRecorder
    {
        [Serializable]
        public class RecordingSettings
        {
            public int width = 1920;
            public int height = 1080;
            /// <summary>
            /// The same frame rate is given to both the controller and the capture, so game
            /// stepping and video timing agree.
            /// </summary>
            public float frameRate = 60;
            public FFmpegPreset preset = FFmpegPreset.H264Default;
            [Tooltip("Steps the game at exactly 1 / frameRate per frame, so slow frames don't drop video frames")]
            public bool offlineMode = true;
        }

        public static void EnableCapture(Camera camera, RecordingSettings settings)
        {
            // Convenience overload that discards the two components.
            EnableCapture(camera, settings, out _, out _);
        }

        public static void EnableCapture(Camera camera, RecordingSettings settings, out CameraCapture capture, out FrameRateController frameRateController)
        {
            // C# requires every out parameter to be assigned before any return, including the
            // early error return below.
            capture = null;
            frameRateController = null;
            if (camera == null)
            {
                Debug.LogError("GameplayRecorder :: no camera to record");
                return;
            }
            if (settings == null)
            {
                // A null settings object records at the defaults: 1920x1080 at 60 frames per
                // second, offline.
                settings = new RecordingSettings();
            }

            GameObject go = camera.gameObject;

            frameRateController = go.GetComponent<FrameRateController>();
            if (frameRateController == null)
            {
                frameRateController = go.AddComponent<FrameRateController>();
            }
            frameRateController.frameRate = settings.frameRate;
            frameRateController.offlineMode = settings.offlineMode;
            // Enabled explicitly because a reused component may have been disabled.
            frameRateController.enabled = true;

            capture = go.GetComponent<CameraCapture>();
            if (capture == null)
            {
                capture = go.AddComponent<CameraCapture>();
            }
            // A width or height entered as 0 or less in the ImGui fields becomes 2.
            capture.width = Mathf.Max(2, settings.width);
            capture.height = Mathf.Max(2, settings.height);
            capture.preset = settings.preset;
            capture.frameRate = settings.frameRate;
            capture.enabled = true;
        }

        /// <summary>
        /// Safe to call on a camera that is not recording.
        /// </summary>
        public static void StopCapture(Camera camera)
        {
            if (camera == null)
            {
                return;
            }
            CameraCapture capture = camera.GetComponent<CameraCapture>();
            if (capture != null)
            {
                // Object.Destroy is deferred to the end of the frame, so both components stay on
                // the camera for the rest of this frame.
                UnityEngine.Object.Destroy(capture);
            }
            FrameRateController frameRateController = camera.GetComponent<FrameRateController>();
            if (frameRateController != null)
            {
                UnityEngine.Object.Destroy(frameRateController);
            }
        }

        public static void DrawSettingsImGUI(RecordingSettings settings)
        {
            if (settings == null)
            {
                return;
            }
            ImGui.InputInt("Width", ref settings.width);
            ImGui.InputInt("Height", ref settings.height);
            ImGui.InputFloat("Frame Rate", ref settings.frameRate);
            ImGui.Checkbox("Offline Mode", ref settings.offlineMode);

            // The chosen combo index is cast straight to FFmpegPreset. This relies on the enum's
            // values running 0, 1, 2 and so on in the order GetNames lists them.
            string[] presets = Enum.GetNames(typeof(FFmpegPreset));
            int preset = (int)settings.preset;
            // Combo returns true only when a different entry is picked, so the preset changes only
            // then.
            if (ImGui.Combo("Preset", ref preset, presets, presets.Length))
            {
                settings.preset = (FFmpegPreset)preset;
            }
        }
    }
}
