/*
 * Checks that the debug screen drives one Dear ImGui frame per engine frame once a game is
 * running.
 */
using Garrato.Player;
using Garrato.UI.Debugging;
using ImGuiNET;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class ImGuiTests : GameTest
    {
        [Fact]
        public void TheDebugScreenLaysOutItsTabsInAnImGuiFrameEachFrame()
        {
            Play();
            // The debug screen, open, and the General tab's debugger.
            var screenObject = new GameObject("DebugTools");
            screenObject.SetActive(false);
            DearDebuggingScreenUI screen = screenObject.AddComponent<DearDebuggingScreenUI>();
            screen.isOpen = true;
            // uiCanvas is private and set by reflection. The object starts inactive so that the
            // screen's fields and the debugger exist before its Awake runs on activation.
            typeof(DearDebuggingScreenUI).GetField("uiCanvas", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(screen, screenObject.AddComponent<Canvas>());
            new GameObject("Debuggers").AddComponent<GeneralDebugger>();
            screenObject.SetActive(true);
            PlayerLoop.Run(0.5f);

            // One Step must advance ImGui's frame count by exactly one and leave draw data with
            // vertices.
            int frame = ImGui.GetFrameCount();
            PlayerLoop.Step();
            Assert.Equal(frame + 1, ImGui.GetFrameCount());
            // The screen's window and the tab's lines were laid out.
            Assert.True(ImGui.GetDrawData().TotalVtxCount > 0);
            NoErrors();
        }
    }
}
