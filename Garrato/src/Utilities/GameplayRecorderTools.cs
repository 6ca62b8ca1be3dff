using System;
using System.Collections.Generic;
using ImGuiNET;
using UnityEngine;

namespace Garrato.Utilities
{
    /// <summary>
    /// Helpers applied every frame while a recording runs. Update gets a dictionary that lives for
    /// one recording, where the tools keep what they need to remember between frames.
    /// </summary>
    [Serializable]
    public class GameplayRecorderTools
    {
        public bool hideCursor = true;
        public bool freezeWorldTime = false;
        [Tooltip("Degrees per second the main camera turns around the world up axis")]
        public float cameraYawSpeed = 0f;

        private const string frozenTimeKey = "frozenWorldDate";

        public static void Update(GameplayRecorderTools tools, Dictionary<string, object> instanceData)
        {
            if (tools == null)
            {
                return;
            }
            if (instanceData == null)
            {
                instanceData = new Dictionary<string, object>();
            }

            if (tools.hideCursor)
            {
                Cursor.visible = false;
            }

            if (tools.freezeWorldTime && TimeManager.Instance != null)
            {
                // The date at the first frame is kept and put back every frame.
                if (!instanceData.TryGetValue(frozenTimeKey, out object frozen))
                {
                    frozen = new WorldDate(TimeManager.Instance.currentDate);
                    instanceData[frozenTimeKey] = frozen;
                }
                TimeManager.Instance.currentDate = new WorldDate((WorldDate)frozen);
            }

            Camera camera = Camera.main;
            if (tools.cameraYawSpeed != 0 && camera != null)
            {
                camera.transform.Rotate(Vector3.up, tools.cameraYawSpeed * Time.unscaledDeltaTime, Space.World);
            }
        }

        public static void DrawSettingsImGUI(GameplayRecorderTools tools)
        {
            if (tools == null)
            {
                return;
            }
            ImGui.Checkbox("Hide Cursor", ref tools.hideCursor);
            ImGui.Checkbox("Freeze World Time", ref tools.freezeWorldTime);
            ImGui.InputFloat("Camera Yaw Speed", ref tools.cameraYawSpeed);
        }
    }
}
