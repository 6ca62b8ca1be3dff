/*
 * Sets a camera's field of view every frame and applies graphics settings whenever GarratoSettings
 * reports a change. The field of view comes from, in order of priority, a fixed zoom value, an
 * override set by other code such as CameraLookAt, or the game's FOV setting scaled and offset
 * plus a temporary kick. Kick coroutines run through CoroutineManager and ramp that extra offset
 * up and back down. Smoothing queries choose between disabled, a per-camera value and the global
 * setting.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

using Garrato.Utility;

namespace Garrato
{
    public class CameraSettings : MonoBehaviour
    {
        [SerializeField]
        private bool enableSmoothing;
        [SerializeField]
        private bool customSmoothing;
        [SerializeField]
        private float customSmoothingValue;
        [SerializeField]
        private bool fov = true;
        [SerializeField]
        private float fovMultiplier = 1;
        [SerializeField]
        private bool layerCullSpherical;
        [SerializeField]
        private bool useRenderDistanceSetting;
        [SerializeField]
        private float fovOffset;
        [SerializeField]
        private float zoomFov;
        private bool enableZoom;
        private bool overrideFov;
        private float overrideFovValue;

        public float OverrideFovValue { get { return overrideFovValue; } }

        private float kickOffset = 0;
        private Camera myCamera;
        private Coroutine fovCoroutine;

        public void Start()
        {
            // The camera is looked up before registering for settings changes, since
            // OnSettingsChange dereferences it.
            myCamera = GetComponent<Camera>();

            GarratoSettings.AddToSettingsChange(OnSettingsChange, true);

            // Spherical layer culling is only ever switched on here, never forced off.
            if (myCamera != null && layerCullSpherical)
            {
                myCamera.layerCullSpherical = layerCullSpherical;
            }
        }

        private void OnDestroy()
        {
            // Unregistering keeps the settings event from calling into a destroyed component.
            GarratoSettings.RemoveFromSettingsChange(OnSettingsChange);
        }

        private void Update()
        {
            // With fov off, this component leaves the camera's field of view untouched.
            if(myCamera != null && fov)
            {
                if(enableZoom)
                {
                    myCamera.fieldOfView = zoomFov;
                }
                else if(overrideFov)
                {
                    myCamera.fieldOfView = overrideFovValue;
                }
                else
                {
                    // Example: a setting of 70, multiplier 1, offset 0 and a kick of 1.5 give
                    // 71.5.
                    myCamera.fieldOfView = (GarratoSettings.currentGameSettings.FOV * fovMultiplier) + fovOffset + kickOffset;
                }
            }
        }

        public void SetEnableZoom(bool enable)
        {
            enableZoom = enable;
        }

        public void EnableOverrideFOV(float value)
        {
            overrideFov = true;
            overrideFovValue = value;
        }

        public void DisableOverrideFOV()
        {
            overrideFov = false;
        }

        /// <summary>
        /// Only the stored custom value changes; GetSmoothing returns it only when both
        /// enableSmoothing and customSmoothing are set.
        /// </summary>
        public void SetSmoothing(bool smooth, float value)
        {
            if(!smooth)
            {
                customSmoothingValue = 0;
                return;
            }

            customSmoothingValue = value;
        }

        public float GetSmoothing()
        {
            if(!enableSmoothing)
            {
                return 0;
            }
            else if(customSmoothing)
            {
                return customSmoothingValue;
            }
            else
            {
                return GarratoSettings.currentGameSettings.cameraSmoothing;
            }
        }

        private void OnSettingsChange()
        {
            if(useRenderDistanceSetting)
            {
                myCamera.farClipPlane = GarratoSettings.currentGraphicsSettings.renderDistance;
            }

            // Any mode other than FXAA or SMAA falls back to no antialiasing; MSAA is turned off
            // either way.
            GraphicSettings.AntialiasingMode mode = GarratoSettings.currentGraphicsSettings.antialiasingMode;
            UniversalAdditionalCameraData camData = myCamera.GetUniversalAdditionalCameraData();
            if(mode == GraphicSettings.AntialiasingMode.None)
            {
                camData.antialiasing = AntialiasingMode.None;
            }
            else if(mode == GraphicSettings.AntialiasingMode.FXAA)
            {
                camData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
            }
            else if(mode == GraphicSettings.AntialiasingMode.SMAA)
            {
                camData.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            }
            else
            {
                camData.antialiasing = AntialiasingMode.None;
            }
            myCamera.allowMSAA = false;
        }

        public void FOVKickUp(FOVKickSettings settings)
        {
            if(GarratoSettings.currentGameSettings.enableFovKick)
            {
                CoroutineManager.RunExternalCoroutine(FOVKickUpCoroutine(settings));
            }
        }

        public void FOVKickDown(FOVKickSettings settings)
        {
            if (GarratoSettings.currentGameSettings.enableFovKick)
            {
                CoroutineManager.RunExternalCoroutine(FOVKickDownCoroutine(settings));
            }
        }

        /// <summary>
        /// kickOffset rises linearly with elapsed time, one step per frame: with FOVIncrease 3 and
        /// TimeToIncrease 1 it is 1.5 half a second in.
        /// </summary>
        private IEnumerator FOVKickUpCoroutine(FOVKickSettings settings)
        {
            float t = 0;

            while(t < settings.TimeToIncrease)
            {
                kickOffset = (t / settings.TimeToIncrease) * settings.FOVIncrease;
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator FOVKickDownCoroutine(FOVKickSettings settings)
        {
            float t = 0;

            // The offset falls from FOVIncrease toward zero over TimeToDecrease and is set to
            // exactly 0 once the loop ends.
            while (t < settings.TimeToDecrease)
            {
                kickOffset = (settings.TimeToDecrease - t) / settings.TimeToDecrease * settings.FOVIncrease;
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            kickOffset = 0;
        }

        [System.Serializable]
        public class FOVKickSettings
        {
            /// <summary>
            /// Defaults widen the view by 3 degrees over 1 second and bring it back over 1 second.
            /// </summary>
            public float FOVIncrease = 3;
            public float TimeToIncrease = 1;
            public float TimeToDecrease = 1;
        }
    }
}
