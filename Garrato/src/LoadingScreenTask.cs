/*
 * Two stream tasks that each finish on their first update. One turns the loading screen on or off,
 * and the other sets the streamer's LoadedInitialCells flag.
 */
using UnityEngine;

namespace Garrato
{
    public class LoadingScreenTask : StreamTask
    {
        private bool enableLoadingScreen;

        public LoadingScreenTask(bool enable)
        {
            this.enableLoadingScreen = enable;
        }

        public override int GetPriority()
        {
            return -100;
        }

        public override void OnStart()
        {
            if (enableLoadingScreen)
            {
                GarratoGame.instance.EnableLoadScreen();
            }
            else
            {
                GarratoGame.instance.DisableLoadScreen();
            }
            // The stream queue's quick mode follows the loading screen: it is on while the screen
            // shows and off when the screen is hidden.
            WorldStreamer.instance.streamQueue.quickMode = enableLoadingScreen;
        }

        public override bool OnUpdate()
        {
            return true;
        }
    }

    /// <summary>
    /// Sets the flag as soon as it starts. Its priority of -200 is below the loading screen task's
    /// -100.
    /// </summary>
    public class SetLoadedInitialCellsTrueTask : StreamTask
    {
        public override int GetPriority()
        {
            return -200;
        }

        public override void OnStart()
        {
            WorldStreamer.instance.LoadedInitialCells = true;
        }

        public override bool OnUpdate()
        {
            return true;
        }
    }
}
