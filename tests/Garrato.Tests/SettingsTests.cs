/*
 * Checks that settings outlast a reboot and reach play. Values saved through GarratoSettings must
 * be read back when GameContent.Start runs again, and Options changes to mouse sensitivity and
 * inversion must change how far, and which way, the camera turns. Each reboot here is
 * GameContent.Start followed by a second of frames.
 */
using System;
using System.IO;
using Garrato.Player;
using Garrato.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Garrato.Tests
{
    public class SettingsTests : GameTest
    {
        [Fact]
        public void SavedGameSettingsAreReadBackOnTheNextBoot()
        {
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Both values are changed in code only after the menu has loaded, so only a save can
            // bring them back after the reboot.
            GarratoSettings.currentGameSettings.mouseSensitivity = 3.5f;
            GarratoSettings.currentGameSettings.militaryTime = true;
            GarratoSettings.SaveGameSettings();

            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal(3.5f, GarratoSettings.currentGameSettings.mouseSensitivity);
            Assert.True(GarratoSettings.currentGameSettings.militaryTime);

            // Custom graphics (level -1) stay custom across boots, so saving again keeps them.
            GarratoSettings.currentGraphicsSettings.shadowQuality = GraphicSettings.ShadowQuality.None;
            // Passing -1 as the level marks these graphics settings as custom.
            GarratoSettings.UpdateSettings(GarratoSettings.currentGraphicsSettings, -1);
            GarratoSettings.SaveGameSettings();
            GarratoSettings.SaveGraphicSettings();
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal(-1, GarratoSettings.currentGameSettings.currentGraphicsSettingLevel);
            // Saving again after the reboot must not replace -1 with a preset. The following boot
            // shows this by finding the shadow setting still None.
            GarratoSettings.SaveGameSettings();
            GameContent.Start(dataPath);
            PlayerLoop.Run(1f);
            Assert.Equal(GraphicSettings.ShadowQuality.None, GarratoSettings.currentGraphicsSettings.shadowQuality);
        }

        [Fact]
        public void TheOptionsMouseSensitivityAndInvertTurnThePlayersLook()
        {
            Play();
            // Yaw and pitch of the view after one frame's mouse move of 10 right and 10 up.
            Vector2 Turn()
            {
                // Euler angles are taken before and after, and DeltaAngle wraps each difference
                // into -180..180.
                Vector3 before = CameraManager.CurrentCamera.transform.eulerAngles;
                InputState.SetAxis("Mouse X", 10f);
                InputState.SetAxis("Mouse Y", 10f);
                PlayerLoop.Step();
                // The axes are cleared and one more step runs, so any turn applied a frame late is
                // still measured, and the move lasts only one frame.
                InputState.ClearAxis("Mouse X");
                InputState.ClearAxis("Mouse Y");
                PlayerLoop.Step();
                Vector3 after = CameraManager.CurrentCamera.transform.eulerAngles;
                return new Vector2(Mathf.DeltaAngle(before.y, after.y), Mathf.DeltaAngle(before.x, after.x));
            }
            // At the starting settings, a 10 by 10 move yaws 20 degrees right and changes pitch by
            // -20. In Unity's angles a negative x delta looks up.
            Assert.InRange((Turn() - new Vector2(20f, -20f)).magnitude, 0f, 0.01f);
            Program.Run("press Escape");
            Program.Run("click Options");
            OptionsGamePanel panel = GarratoGame.instance.gameUI.optionsPanel.gamePanel;
            panel.mouseSensitivity.value = 1f;
            // Both inversions are set in a single assignment.
            panel.mouseInvertX.isOn = panel.mouseInvertY.isOn = true;
            Program.Run("click Apply");
            // The two Escapes close Options and then the layer that opened it, back to play.
            Program.Run("press Escape");
            Program.Run("press Escape");
            // At sensitivity 1 with both axes inverted, the same move gives -10 and +10: half the
            // earlier turn, in reverse.
            Assert.InRange((Turn() - new Vector2(-10f, 10f)).magnitude, 0f, 0.01f);
            NoErrors();
        }
    }
}
