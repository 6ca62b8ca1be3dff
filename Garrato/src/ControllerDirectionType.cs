namespace Garrato
{
    /// <summary>
    /// The two action buttons of the player's controls, as the button numbers the hand state
    /// handlers take (Unity's mouse button order: 0 primary, 1 secondary).
    /// </summary>
    public static class ControllerDirectionType
    {
        public const int Primary = 0;
        public const int Secondary = 1;
    }
}
