// Stand-in for Unity Standard Assets' MouseLook (as the game extends it) and the UnityStandardAssets.Effects namespace.
using System;
using UnityEngine;

/// <summary>
/// Turns mouse axes into rotations: yaw on the character, pitch on the camera (two transforms), or yaw and pitch
/// on one transform. Sensitivity and smoothing come from the fields.
/// </summary>
[Serializable]
public class MouseLook
{
    public float XSensitivity = 2f;
    public float YSensitivity = 2f;
    public bool clampVerticalRotation = true;
    public float MinimumX = -90f;
    public float MaximumX = 90f;
    public bool smooth;
    public float smoothTime = 5f;
    public bool ignoreTimescale;

    private Quaternion m_CharacterTargetRot = Quaternion.identity;
    private Quaternion m_CameraTargetRot = Quaternion.identity;

    /// <summary>Starts the one-transform look from this transform's rotation.</summary>
    public void Init(Transform camera)
    {
        m_CameraTargetRot = camera.localRotation;
    }

    public void Init(Transform character, Transform camera)
    {
        m_CharacterTargetRot = character.localRotation;
        m_CameraTargetRot = camera.localRotation;
    }

    public void InitCharacter(Transform character)
    {
        m_CharacterTargetRot = character.localRotation;
    }

    public void SetRotation(Quaternion camera)
    {
        m_CameraTargetRot = camera;
    }

    public void SetRotation(Quaternion camera, Quaternion character)
    {
        m_CameraTargetRot = camera;
        m_CharacterTargetRot = character;
    }

    /// <summary>Yaw turns the character, pitch tilts the camera.</summary>
    public void LookRotation(Transform character, Transform camera, float sensitivityMultiplier)
    {
        float yRot = Input.GetAxis("Mouse X") * XSensitivity * sensitivityMultiplier;
        float xRot = Input.GetAxis("Mouse Y") * YSensitivity * sensitivityMultiplier;

        m_CharacterTargetRot *= Quaternion.Euler(0f, yRot, 0f);
        m_CameraTargetRot *= Quaternion.Euler(-xRot, 0f, 0f);
        if (clampVerticalRotation) m_CameraTargetRot = ClampPitch(m_CameraTargetRot);

        if (smooth)
        {
            float t = smoothTime * DeltaTime();
            character.localRotation = Quaternion.Slerp(character.localRotation, m_CharacterTargetRot, t);
            camera.localRotation = Quaternion.Slerp(camera.localRotation, m_CameraTargetRot, t);
        }
        else
        {
            character.localRotation = m_CharacterTargetRot;
            camera.localRotation = m_CameraTargetRot;
        }
    }

    /// <summary>Yaw (around world up) and pitch (around the local right axis) on one transform.</summary>
    public void LookRotation(Transform camera, float sensitivityMultiplier)
    {
        float yRot = Input.GetAxis("Mouse X") * XSensitivity * sensitivityMultiplier;
        float xRot = Input.GetAxis("Mouse Y") * YSensitivity * sensitivityMultiplier;

        m_CameraTargetRot = Quaternion.Euler(0f, yRot, 0f) * m_CameraTargetRot * Quaternion.Euler(-xRot, 0f, 0f);
        if (clampVerticalRotation)
        {
            Vector3 e = m_CameraTargetRot.eulerAngles;
            float pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, e.x), MinimumX, MaximumX);
            m_CameraTargetRot = Quaternion.Euler(pitch, e.y, e.z);
        }

        if (smooth) camera.localRotation = Quaternion.Slerp(camera.localRotation, m_CameraTargetRot, smoothTime * DeltaTime());
        else camera.localRotation = m_CameraTargetRot;
    }

    private float DeltaTime()
    {
        return ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    // Clamps a pure pitch rotation (around x) to MinimumX..MaximumX degrees.
    private Quaternion ClampPitch(Quaternion q)
    {
        if (q.w == 0f) return q;
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1f;
        float angleX = 2f * Mathf.Rad2Deg * Mathf.Atan(q.x);
        angleX = Mathf.Clamp(angleX, MinimumX, MaximumX);
        q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angleX);
        return Quaternion.Normalize(q);
    }
}

namespace UnityStandardAssets.Effects
{
    // The Standard Assets effects namespace the game imports; nothing in it is used.
    internal static class EffectsNamespace
    {
    }
}
