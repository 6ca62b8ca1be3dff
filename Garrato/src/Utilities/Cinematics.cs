namespace Garrato.Utilities
{
    /// <summary>
    /// Whether the game is being filmed rather than played from the player's view. In cinematic mode
    /// the view is not the player's aim, so gameplay that normally follows the camera (such as shots
    /// leaving from the eye) uses the character's own body instead.
    /// </summary>
    [ScanClassForReload]
    public static class Cinematics
    {
        /// <summary>
        /// Cinematic mode forced on from the debugging tools.
        /// </summary>
        [ClearOnReload]
        public static bool DebugCinematicMode;

        /// <summary>
        /// True while cinematic mode is forced on, or while the free camera has taken over the view.
        /// </summary>
        public static bool IsCinematicMode
        {
            get { return DebugCinematicMode || FreeCamera.IsActive; }
        }
    }
}
