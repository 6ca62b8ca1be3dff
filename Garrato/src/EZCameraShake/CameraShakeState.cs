namespace EZCameraShake {
/// <summary>
/// The current state of the camera shake instance.
/// </summary>
public enum CameraShakeState {
    /// <summary>
    /// The camera shake instance is currently fading in.
    /// </summary>
    FadingIn,
    /// <summary>
    /// The camera shake instance is currently fading out.
    /// </summary>
    FadingOut,
    /// <summary>
    /// The camera shake instance is currently sustained at its roughness and magnitude.
    /// </summary>
    Sustained,
    /// <summary>
    /// The camera shake instance is currently not shaking at all.
    /// </summary>
    Inactive
}
}
