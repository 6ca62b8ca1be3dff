using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks the camera the game is currently viewed through (player rigs, the free camera, the death
/// camera...). Systems that cull, sort or place things by the viewer read it from here and listen
/// to <see cref="OnCameraChange"/> to follow switches.
/// </summary>
[ScanClassForReload]
public static class CameraManager
{
    [ClearOnReload]
    private static Camera currentCamera;

    [ClearOnReload]
    private static Camera[] currentCameraChildren = new Camera[0];

    [ClearOnReload]
    private static AudioListener currentListener;

    [ClearOnReload]
    private static Vector3 lastCameraPosition;

    /// <summary>
    /// Raised after the current camera changes.
    /// </summary>
    [ClearOnReload]
    public static event Action OnCameraChange;

    /// <summary>
    /// The camera the game is viewed through, as last set by <see cref="SetCurrentCamera"/>.
    /// </summary>
    public static Camera CurrentCamera
    {
        get { return currentCamera; }
    }

    /// <summary>
    /// The other cameras under the current camera (overlay and effect cameras of the same rig),
    /// without the current camera itself.
    /// </summary>
    public static Camera[] CurrentCameraChildren
    {
        get { return currentCameraChildren; }
    }

    /// <summary>
    /// The current camera's position; the last known one while there is no camera.
    /// </summary>
    public static Vector3 CurrentCameraPosition
    {
        get
        {
            if (currentCamera != null)
                lastCameraPosition = currentCamera.transform.position;
            return lastCameraPosition;
        }
    }

    /// <summary>
    /// The audio listener that hears the game: the one on the current camera's rig, or any
    /// active one in the scene when the rig has none.
    /// </summary>
    public static AudioListener CurrentListener
    {
        get
        {
            if (currentListener == null || !currentListener.isActiveAndEnabled)
                currentListener = FindListener(currentCamera);
            return currentListener;
        }
    }

    /// <summary>
    /// The mouse look driving the current camera, when it is not the player's (the free camera).
    /// </summary>
    public static MouseLook CurrentMouseLook { get; private set; }

    /// <summary>
    /// Makes <paramref name="camera"/> the current camera and raises <see cref="OnCameraChange"/>
    /// when it differs from the previous one.
    /// </summary>
    public static void SetCurrentCamera(Camera camera)
    {
        bool changed = camera != currentCamera;
        currentCamera = camera;

        var children = new List<Camera>();
        if (camera != null)
        {
            lastCameraPosition = camera.transform.position;
            foreach (Camera child in camera.GetComponentsInChildren<Camera>(true))
            {
                if (child != camera) children.Add(child);
            }
        }
        currentCameraChildren = children.ToArray();
        currentListener = FindListener(camera);

        if (changed) OnCameraChange?.Invoke();
    }

    /// <summary>
    /// Sets the mouse look that drives the current camera.
    /// </summary>
    public static void SetCurrentMouseLook(MouseLook mouseLook)
    {
        CurrentMouseLook = mouseLook;
    }

    private static AudioListener FindListener(Camera camera)
    {
        AudioListener listener = null;
        if (camera != null)
        {
            listener = camera.GetComponentInChildren<AudioListener>();
            if (listener == null) listener = camera.GetComponentInParent<AudioListener>();
        }
        if (listener == null) listener = UnityEngine.Object.FindObjectOfType<AudioListener>();
        return listener;
    }
}
