using UnityEngine;
using Garrato;

/// <summary>
/// Handles all camera features and settings.
/// </summary>
public class PlayerCameraController : MonoBehaviour
{
    [Header("Cameras")] [SerializeField] private Camera firstPersonCamera;
    [SerializeField] private Camera thirdPersonCamera;

    [Header("Pivots")] [SerializeField] private Transform firstPersonCameraPivot;
    [SerializeField] private Transform thirdPersonCameraPivot;

    [Header("Camera Shakers")] [SerializeField]
    private EZCameraShake.CameraShaker firstPersonShaker;
    [SerializeField] private EZCameraShake.CameraShaker thirdPersonShaker;

    [Header("Camera Shake Settings")] [SerializeField]
    private float shakeRoughness;
    [SerializeField] private float shakeAmountMultiplier;
    [SerializeField] private float minShakeAmount;
    [SerializeField] private float maxShakeAmount;
    [SerializeField] private float shakeFadeIn;
    [SerializeField] private float shakeFadeOut;

    [Header("Misc")] [SerializeField] private CameraShakeValues defaultParryShake;
    [SerializeField] private CameraShakeValues stunShake;

    [SerializeField] private CameraCollider thirdPersonCameraCollider;
    [SerializeField] private CameraSettings.FOVKickSettings runFOVKick;
    [SerializeField] private Transform firstPersonAvatarRotater;

    public CameraShakeValues DefaultParryShake => defaultParryShake;
    public bool IsFreecamEnabled { get; set; } = false;
    /// <summary>
    /// Can the player change camera mode, or are they locked in third person?
    /// </summary>
    public bool lockedInThirdPerson { get; set; } = false;
    /// <summary>
    /// Was the player last frame in first person mode?
    /// </summary>
    public bool wasInFirstPerson { get; set; } = false;

    /// <summary>
    /// The current active camera.
    /// </summary>
    public Camera currentCamera { get; private set; }
    public Camera FirstPersonCamera => firstPersonCamera;
    public Camera ThirdPersonCamera => thirdPersonCamera;
    public Transform FirstPersonCameraPivot => firstPersonCameraPivot;
    public Transform ThirdPersonCameraPivot => thirdPersonCameraPivot;
    public EZCameraShake.CameraShaker CurrentShaker
    {
        get
        {
            // The choice follows the firstPerson flag, not currentCamera.
            if (firstPerson) return firstPersonShaker;
            else
                return thirdPersonShaker;
        }
    }
    public Transform CurrentCameraPivot
    {
        get
        {
            if (firstPerson)
                return firstPersonCameraPivot;
            else
                return thirdPersonCameraPivot;
        }
    }

    /// <summary>
    /// Is the first person camera active?
    /// </summary>
    public bool firstPerson { get; private set; } = true;

    private PlayerCharacter player;

    private void Awake()
    {
        player = GetComponent<PlayerCharacter>();

        // firstPerson starts true, so the first person camera is current on load.
        if (firstPerson)
            currentCamera = firstPersonCamera;
        else
            currentCamera = thirdPersonCamera;
    }

    private bool lastFrameSprinting = false;

    private void Update()
    {
        bool sprintingThisFrame = player.IsSprintingAndAllowedTo;
        // The kick fires only on the frame sprinting starts or stops, not every frame.
        if (lastFrameSprinting != sprintingThisFrame)
        {
            if (sprintingThisFrame) FOVKickUp(runFOVKick);
            else FOVKickDown(runFOVKick);

            // This is stored after the kick so the next frame compares against the new state.
            lastFrameSprinting = sprintingThisFrame;
        }

        // In first person the avatar follows the camera's world rotation. Otherwise it is reset to
        // its parent's orientation.
        if (firstPerson)
            firstPersonAvatarRotater.rotation = FirstPersonCamera.transform.rotation;
        else
            firstPersonAvatarRotater.localRotation = Quaternion.identity;

    }

    /// <summary>
    /// Determines whether the current camera is the first person camera.
    /// </summary>
    /// <returns>True if <see cref="currentCamera"/> is <see cref="firstPersonCamera"/>.</returns>
    public bool IsFirstPerson()
    {
        if (currentCamera == firstPersonCamera)
            return true;
        return false;
    }

    public void StunShake()
    {
        ShakeCamera(stunShake);
    }

    /// <summary>
    /// Shake camera to overhaul damage. Will be different according to player and enemy
    /// health.
    /// </summary>
    /// <param name="damage">Damage.</param>
    public void DamageShake(float damage)
    {
        // Damage is taken as a fraction of maximum health, clamped to 0..1. For example, 50 damage
        // against 200 maximum health gives 0.25 before both multipliers are applied.
        float amount = Mathf.Clamp(damage / player.Stats.health.MaximumValue.Value, 0f, 1f)
            * shakeAmountMultiplier * RPGBalance.Instance.playerDamageCameraShakeMultiplier;

        // Even zero or negative damage still shakes at minShakeAmount.
        if (amount < minShakeAmount)
            amount = minShakeAmount;

        // The maximum is applied after the minimum, so if minShakeAmount is set above
        // maxShakeAmount the result is always maxShakeAmount.
        if (amount > maxShakeAmount)
            amount = maxShakeAmount;

        ShakeCamera(amount, shakeRoughness, shakeFadeIn, shakeFadeOut);
    }

    /// <summary>
    /// Changes third person camera distance, ignoring colisions.
    /// </summary>
    /// <param name="deltaDistance">Delta distance.</param>
    public void ChangeThirdPersonDist(float deltaDistance)
    {
        thirdPersonCameraCollider.ChangeDist(deltaDistance);
    }

    /// <summary>
    /// Kicks the field of view up on both cameras.
    /// </summary>
    /// <param name="settings">Settings.</param>
    public void FOVKickUp(CameraSettings.FOVKickSettings settings)
    {
        firstPersonCamera.GetComponent<CameraSettings>().FOVKickUp(settings);
        thirdPersonCamera.GetComponent<CameraSettings>().FOVKickUp(settings);
    }

    /// <summary>
    /// Kicks the field of view down on both cameras.
    /// </summary>
    /// <param name="settings">Settings.</param>
    public void FOVKickDown(CameraSettings.FOVKickSettings settings)
    {
        firstPersonCamera.GetComponent<CameraSettings>().FOVKickDown(settings);
        thirdPersonCamera.GetComponent<CameraSettings>().FOVKickDown(settings);
    }

    public void ShakeCamera(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
    {
        // The strength factor is 3 minus the setting's integer value. A setting of 1 gives a
        // factor of 2, and a setting of 3 gives 0, which zeroes the magnitude.
        int shakeStrength = 3 - (int)GarratoSettings.currentGameSettings.cameraShakeStrength;
        magnitude *= RPGBalance.Instance.shakeMagnitudeMult * shakeStrength;
        roughness *= RPGBalance.Instance.shakeRoughnessMult;
        fadeInTime *= RPGBalance.Instance.shakeFadeInTimeMult;
        fadeOutTime *= RPGBalance.Instance.shakeFadeOutTimeMult;


        // Only the shaker for the current mode is used. If it is unassigned, the call does
        // nothing.
        if (CurrentShaker != null)
            CurrentShaker.ShakeOnce(magnitude, roughness, fadeInTime, fadeOutTime);
    }

    public void ShakeCamera(CameraShakeValues values)
    {
        ShakeCamera(values.magnitude, values.roughness, values.fadeIn, values.fadeOut);
    }

    /// <summary>
    /// Resets the per-layer cull distances of the camera.
    /// </summary>
    /// <param name="camera">Camera.</param>
    public void UpdateCameraCullDist(Camera camera)
    {
        // Nothing is reset until graphics settings exist.
        if (GarratoSettings.currentGraphicsSettings == null)
            return;
        if (camera == null)
            return;

        // A fresh array holds 32 zeros, one per Unity layer. A zero distance makes that layer use
        // the camera's far clip plane.
        float[] dists = new float[32];
        camera.layerCullDistances = dists;
    }

    /// <summary>
    /// Gets the camera pivot bone.
    /// </summary>
    /// <returns>The camera pivot bone.</returns>
    public Transform GetCameraPivotBone()
    {
        if (firstPerson)
        {
            // The first person and third person pivots are looked up by different bone names on
            // the avatar.
            return player.avatar.FindBoneFromList("camerapivot_fp");
        }
        else
            return player.avatar.FindBoneFromList("camerapivot");
    }

    /// <summary>
    /// Enables the active camera opposite to what it is now. Checks for <see cref="lockedInThirdPerson"/> being true.
    /// </summary>
    public void ToggleCameraMode()
    {
        if (lockedInThirdPerson)
            return;
        // The target mode is decided from currentCamera, not the firstPerson flag.
        EnableCamera(currentCamera != firstPersonCamera);
    }

    /// <summary>
    /// Enables one of the camera modes at a time. If "force" is false it will not swich camera
    /// if it's already in a correct mode. If you want to force it on, turn "force" to true.
    /// </summary>
    /// <param name="toFirstPerson">If set to <c>true</c> will set it into first person mode.</param>
    /// <param name="force">If set to <c>true</c> will force to switch camera, even if already turned on.</param>
    public void EnableCamera(bool toFirstPerson, bool force = false)
    {
        // Without force, a request for the mode already recorded in firstPerson is ignored.
        if (!force && firstPerson == toFirstPerson)
            return;

        // The call order matters: the call passing true for active makes its camera current before
        // the other camera is processed.
        SetCameraActive(toFirstPerson, true);
        SetCameraActive(!toFirstPerson, false);

        // The player is notified only when a switch actually runs.
        player.OnEnableCamera();
    }


    public void SetCameraActive(bool active, bool firstperson)
    {
        // The second argument chooses which camera rig is affected, and the first chooses whether
        // it is turned on.
        var camera = firstperson ? firstPersonCamera : thirdPersonCamera;
        if (active)
        {
            currentCamera = camera;
            UpdateCameraCullDist(currentCamera);
            CameraManager.SetCurrentCamera(currentCamera);
        }

        // Every Camera under the chosen rig, including the rig's own, is enabled or disabled
        // together.
        foreach (var item in camera.GetComponentsInChildren<Camera>())
        {
            item.enabled = active;
        }

        // firstPerson is updated only when the first person rig is the one being changed.
        if (firstperson)
            this.firstPerson = active;
    }
}
