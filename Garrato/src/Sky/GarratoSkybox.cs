/*
 * Drives the sky from the current time of day and the active weather's sky values. Each update
 * turns the time into a world rotation and turns the sun and moon transforms with it. It also
 * parents the one directional light to whichever body is lit, and writes colors, exponents and a
 * sun vector into a private copy of the sky material. In edit mode this runs every frame. In play
 * mode, shader and reflection-probe updates are throttled by their delays unless a weather
 * transition is running. Init installs the material and light into RenderSettings and registers
 * ambient and fog callbacks, and OnDisable undoes this.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato.Sky
{
    [ScanClassForReload]
    public class GarratoSkybox : MonoBehaviour
    {
        /// <summary>
        /// Set in Start to whichever skybox started most recently.
        /// </summary>
        [ClearOnReload]
        public static GarratoSkybox instance;

        [SerializeField]
        [Range(-180, 180)]
        protected float worldLongitude = 25.0f;

        /// <summary>
        /// Time used whenever TimeManager.Instance is null. It is on the same 0 to 1 scale that the
        /// curves below are sampled on.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        protected float editorTime = 0.5f;

        [SerializeField]
        public float sunStartTime = 0.22f;

        [SerializeField]
        public float sunEndTime = 0.77f;

        /// <summary>
        /// Both moon curves are sampled at the current time. By default yaw stays at 1 and pitch
        /// rises from 1 to 360 across the 0 to 1 range.
        /// </summary>
        [SerializeField]
        public AnimationCurve moonYawCurve = AnimationCurve.Linear(0, 1, 1, 1);

        [SerializeField]
        public AnimationCurve moonPitchCurve = AnimationCurve.Linear(0, 1, 1, 360);

        [SerializeField]
        public float shaderUpdateDelay = 0.1f;

        [SerializeField]
        public float reflectionsUpdateDelay = 0.1f;

        /// <summary>
        /// Sun light is full from 0.30 to 0.70 and zero before 0.25 and after 0.75. Because
        /// sunStartTime is 0.22, the light is on the sun from 0.22 to 0.25 but at zero intensity.
        /// </summary>
        [SerializeField]
        public AnimationCurve sunLightIntensityCurve = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0),
                new Keyframe(0.25f, 0),
                new Keyframe(0.30f, 1),
                new Keyframe(0.70f, 1),
                new Keyframe(0.75f, 0),
                new Keyframe(1f, 0),
            },
        };

        /// <summary>
        /// Moon light is 0.2 at night and 0 between 0.22 and 0.77. These are the same points as the
        /// default sunStartTime and sunEndTime.
        /// </summary>
        [SerializeField]
        public AnimationCurve moonLightIntensityCurve = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 0.2f),
                new Keyframe(0.20f, 0.2f),
                new Keyframe(0.22f, 0),
                new Keyframe(0.77f, 0),
                new Keyframe(0.80f, 0.2f),
                new Keyframe(1f, 0.2f),
            },
        };

        [SerializeField]
        public AnimationCurve starsIntensityCurve = new AnimationCurve
        {
            keys = new[]
            {
                new Keyframe(0, 1),
                new Keyframe(0.20f, 1),
                new Keyframe(0.25f, 0),
                new Keyframe(0.75f, 0),
                new Keyframe(0.80f, 1),
                new Keyframe(1f, 1),
            },
        };

        [SerializeField]
        public Material skyMaterial;

        [SerializeField]
        public Light directionalLight;

        [SerializeField]
        public Transform sunTransform;

        [SerializeField]
        protected Transform moonTransform;

        [SerializeField]
        protected ReflectionProbe reflectionProbe;
        /// <summary>
        /// Copy of skyMaterial made in Init. Every shader write goes to this copy, so the
        /// skyMaterial asset itself is not modified.
        /// </summary>
        private Material internalMaterial;

        /// <summary>
        /// Maps a property name to its Shader.PropertyToID result. GetShaderID fills it on first
        /// use.
        /// </summary>
        private Dictionary<string, int> shaderPropertyIDs = new Dictionary<string, int>();

        protected float moonYaw;
        protected float moonPitch;

        protected const int k_RightAngle = 90;

        protected Transform directionalLightTransform;

        /// <summary>
        /// Falls back to the identity matrix when no sun transform is assigned.
        /// </summary>
        public Matrix4x4 SunMatrix
        {
            get
            {
                if (sunTransform != null)
                {
                    return sunTransform.worldToLocalMatrix;
                }

                return Matrix4x4.identity;
            }
        }

        public bool IsSunLight { get; private set; }
        public bool IsMoonLight { get; private set; }
        /// <summary>
        /// A value of -1 means never updated, and Update treats that as due immediately.
        /// </summary>
        protected float lastShaderUpdate = -1;
        protected float lastAmbientUpdate = -1;
        protected float lastReflectionUpdate = -1;
        protected bool enableRelections = true;

        public bool MoonLightEnable { get; set; }

        /// <summary>
        /// Number of coming Update calls that will each re-render the reflection probe. ForceUpdate
        /// sets it to 30, and any regular reflection update sets it back to 0.
        /// </summary>
        protected int updateReflectionsNextFrame = 0;

        public Vector3 SunDirection
        {
            get
            {
                return -sunTransform.forward;
            }
        }

        public Vector3 MoonDirection
        {
            get
            {
                return -moonTransform.forward;
            }
        }

        protected float CurrentTime
        {
            get
            {
                if (TimeManager.Instance != null)
                {
                    return TimeManager.Instance.GetTime();
                }
                else
                {
                    return editorTime;
                }
            }
        }

        public Vector3 WorldRotation { get; private set; }

        /// <summary>
        /// Applies sky values and shader at once. It then schedules 30 frames of probe re-renders,
        /// which Update runs even when the throttled path would not.
        /// </summary>
        public void ForceUpdate()
        {
            UpdateSimpleSkyValues();
            UpdateShader();
            updateReflectionsNextFrame = 30;
        }

        /// <summary>
        /// Start runs after OnEnable, so Init has already tried to create internalMaterial before
        /// these first updates.
        /// </summary>
        private void Start()
        {
            instance = this;
            if (GarratoGame.instance != null)
            {
                GarratoGame.instance.SkyLoad();
            }

            UpdateSimpleSkyValues();
            UpdateShader();
            UpdateReflections(false);
        }

        private void Update()
        {
            if (!Application.isPlaying)
            {
                UpdateSimpleSkyValues();
                UpdateShader();
            }
            else
            {
                // Sky values come from the current weather, so play-mode updates wait until one
                // exists. This includes the scheduled probe renders below.
                if (WeatherManager.instance.GetCurrentWeather() == null)
                {
                    return;
                }
                UpdateSimpleSkyValues();
                // During a weather transition the shader and probe are refreshed every frame, and
                // any pending frames scheduled by ForceUpdate are cancelled.
                if (WeatherManager.instance.weatherTransitionEnabled)
                {
                    UpdateShader();
                    UpdateReflections(false);
                    updateReflectionsNextFrame = 0;
                }
                else
                {
                    // With the default 0.1 s delay, the shader is updated at most about ten times
                    // per second.
                    if (Time.time > lastShaderUpdate + shaderUpdateDelay || lastShaderUpdate == -1)
                    {
                        UpdateShader();
                        lastShaderUpdate = Time.time;
                    }

                    if (Time.time > lastReflectionUpdate + reflectionsUpdateDelay || lastReflectionUpdate == -1)
                    {
                        UpdateReflections(false);
                        lastReflectionUpdate = Time.time;
                        updateReflectionsNextFrame = 0;
                    }
                }
            }

            // Counts down the frames scheduled by ForceUpdate. This also runs in edit mode.
            if (updateReflectionsNextFrame > 0)
            {
                UpdateReflections(true);
                updateReflectionsNextFrame--;
            }
        }

        /// <summary>
        /// Converts each property name once and reuses the ID afterwards. Entries are never
        /// removed.
        /// </summary>
        private int GetShaderID(string property)
        {
            if (!shaderPropertyIDs.ContainsKey(property))
            {
                shaderPropertyIDs[property] = Shader.PropertyToID(property);
            }
            return shaderPropertyIDs[property];
        }

        /// <summary>
        /// Can run more than once: from OnEnable and lazily from UpdateSimpleSkyValues. The
        /// material copy is only made if none exists yet, and RenderSettings.sun is only set in
        /// play mode.
        /// </summary>
        protected virtual void Init()
        {
            if (directionalLight != null)
            {
                directionalLightTransform = directionalLight.transform;
            }

            if (Application.isPlaying)
            {
                RenderSettings.sun = directionalLight;
            }

            if (internalMaterial == null && skyMaterial != null)
            {
                internalMaterial = new Material(skyMaterial);
            }

            // This is assigned even when internalMaterial is still null because skyMaterial is
            // unset, which clears the scene skybox.
            RenderSettings.skybox = internalMaterial;

            // Lets AmbienceManager pull ambient light and fog from this sky through the two
            // callbacks at the end of the class.
            WorldSingleton<AmbienceManager>.Instance.RegisterAmbientLightingFunction(0, UpdateAmbientLighting);
            WorldSingleton<AmbienceManager>.Instance.RegisterFogFunction(0, UpdateFog);
        }

        private void OnEnable()
        {
            Init();
        }

        private void OnDisable()
        {
            // Only clears render settings that still point at this component's material and light,
            // so another sky's values are left in place.
            if (RenderSettings.skybox == internalMaterial)
            {
                RenderSettings.skybox = null;
            }

            if (RenderSettings.sun == directionalLight)
            {
                RenderSettings.sun = null;
            }

            // Unregistering is skipped while the ambience singleton is quitting or reloading.
            if (!WorldSingleton<AmbienceManager>.IsQuittingOrReloading)
            {
                WorldSingleton<AmbienceManager>.Instance.UnregisterAmbientLightingFunction(UpdateAmbientLighting);
                WorldSingleton<AmbienceManager>.Instance.UnregisterFogFunction(UpdateFog);
            }
        }

        /// <summary>
        /// When disperseOverFrames is true, the probe renders with time slicing off and is then
        /// left set to IndividualFaces. When it is false, the probe renders under whatever mode it
        /// already has.
        /// </summary>
        protected void UpdateReflections(bool disperseOverFrames)
        {
            if (!enableRelections || reflectionProbe == null) return;

            if (disperseOverFrames)
                reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;

            reflectionProbe.RenderProbe();

            if (disperseOverFrames)
                reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;
        }

        /// <summary>
        /// Order matters: UpdateTime sets WorldRotation and IsSunLight, and SunRotation, DirLight
        /// and Moon all read them.
        /// </summary>
        protected void UpdateSimpleSkyValues()
        {
            // Without the material copy nothing moves, so a skybox with no skyMaterial never turns
            // its sun or moon.
            if (internalMaterial == null) return;
            if (directionalLightTransform == null)
            {
                Init();
            }
            UpdateTime();
            SunRotation();
            DirLight();
            Moon();
        }

        /// <summary>
        /// Requires internalMaterial and WeatherManager.instance to exist. Star intensity is
        /// starsIntensityCurve at the current time, scaled by the weather's starBrightness.
        /// </summary>
        protected void UpdateShader()
        {
            Atmosphere();
            SunMaterial();
            internalMaterial.SetFloat(GetShaderID("_StarsIntensity"), starsIntensityCurve.Evaluate(CurrentTime) * WeatherManager.instance.GetSkyFloat("starBrightness"));
            internalMaterial.SetFloat(GetShaderID("_SkyIntensity"), WeatherManager.instance.GetSkyFloat("exposure"));
        }

        /// <summary>
        /// IsSunLight needs the time strictly between sunStartTime and sunEndTime, so both end
        /// points count as moon light. The pitch maps 0 to 1 onto a full turn shifted by 90
        /// degrees: time 0 gives -90, 0.25 gives 0 and 0.5 gives 90.
        /// </summary>
        protected void UpdateTime()
        {
            IsSunLight = (CurrentTime > sunStartTime && CurrentTime < sunEndTime);
            IsMoonLight = !IsSunLight;

            WorldRotation = new Vector3()
            {
                x = (CurrentTime * 360) - k_RightAngle,
                y = worldLongitude,
                z = 0,
            };
        }

        private void Atmosphere()
        {
            internalMaterial.SetColor(GetShaderID("_SkyColor1"), WeatherManager.instance.GetSkyColor("topColor"));
            internalMaterial.SetColor(GetShaderID("_SkyColor2"), WeatherManager.instance.GetSkyColor("horizonColor"));
            internalMaterial.SetColor(GetShaderID("_SkyColor3"), WeatherManager.instance.GetSkyColor("bottomColor"));
            internalMaterial.SetFloat(GetShaderID("_SkyExponent1"), WeatherManager.instance.GetSkyFloat("topColorExponent"));
            internalMaterial.SetFloat(GetShaderID("_SkyExponent2"), WeatherManager.instance.GetSkyFloat("bottomColorExponent"));
        }

        protected virtual void SunRotation()
        {
            if (sunTransform == null) return;
            // We rotate by -y because the Sun texture has the Sun move from right to left
            sunTransform.localEulerAngles = new Vector3(WorldRotation.x, -WorldRotation.y, 0);
        }

        protected virtual void SunMaterial()
        {
            // Builds a unit direction from pitch and yaw. At time 0.5 the pitch is 90, so the
            // vector is (0, 1, 0) whatever the longitude. At time 0.25 with longitude 25, yaw is
            // 155 degrees and the vector is about (0.42, 0, -0.91).
            float yawRad = (180 - WorldRotation.y) * Mathf.Deg2Rad;
            float pitchRad = WorldRotation.x * Mathf.Deg2Rad;
            Vector4 sunVector = new Vector4(Mathf.Cos(pitchRad) * Mathf.Sin(yawRad), Mathf.Sin(pitchRad), Mathf.Cos(pitchRad) * Mathf.Cos(yawRad), 0);
            internalMaterial.SetVector(GetShaderID("_SunVector"), sunVector);
            internalMaterial.SetColor(GetShaderID("_SunColor"), WeatherManager.instance.GetSkyColor("sunColor"));
            internalMaterial.SetFloat(GetShaderID("_SunIntensity"), WeatherManager.instance.GetSkyFloat("sunSize"));
        }

        protected virtual void Moon()
        {
            if (moonTransform == null) return;

            moonYaw = moonYawCurve.Evaluate(CurrentTime);
            moonPitch = moonPitchCurve.Evaluate(CurrentTime);

            moonTransform.localEulerAngles = new Vector3(moonPitch, moonYaw, 0);
            // The negative x scale mirrors the moon. The moon is reparented under the skybox on
            // every update.
            moonTransform.localScale = new Vector3(-1f, 1f, 1f);
            moonTransform.parent = transform;
        }

        protected void DirLight()
        {
            if (directionalLight == null || directionalLight.transform == null) return;

            // One directional light serves both sun and moon: it moves under the lit body and
            // takes that body's curve and weather color. At time 0.5 the intensity is 1 times
            // sunLightIntensityMultiplier, and at 0.9 it is 0.2 with moonLightColor.
            if (IsSunLight)
            {
                directionalLightTransform.parent = sunTransform.transform;

                directionalLight.intensity = sunLightIntensityCurve.Evaluate(CurrentTime) * WeatherManager.instance.GetSkyFloat("sunLightIntensityMultiplier");
                directionalLight.color = WeatherManager.instance.GetSkyColor("sunLightColor");
            }
            else
            {
                directionalLightTransform.parent = moonTransform.transform;

                directionalLight.intensity = moonLightIntensityCurve.Evaluate(CurrentTime);
                directionalLight.color = WeatherManager.instance.GetSkyColor("moonLightColor");
            }

            directionalLight.transform.localRotation = new Quaternion();
        }

        /// <summary>
        /// Called by AmbienceManager through the registration in Init. It reads the weather's three
        /// ambient colors at call time and uses full effect strength.
        /// </summary>
        private AmbienceManager.AmbientLightingSettings UpdateAmbientLighting()
        {
            return new AmbienceManager.AmbientLightingSettings()
            {
                ambientSkyColor = WeatherManager.instance.GetSkyColor("ambientSkyColor"),
                ambientEquatorColor = WeatherManager.instance.GetSkyColor("ambientEquatorColor"),
                ambientGroundColor = WeatherManager.instance.GetSkyColor("ambientGroundColor"),
                effectStrength = 1,
            };
        }

        /// <summary>
        /// Called the same way, returning the weather's current fog color and start and end
        /// distances.
        /// </summary>
        private AmbienceManager.FogSettings UpdateFog()
        {
            return new AmbienceManager.FogSettings()
            {
                fogColor = WeatherManager.instance.GetSkyColor("fogColor"),
                fogStartDistance = WeatherManager.instance.GetSkyFloat("fogStartDistance"),
                fogEndDistance = WeatherManager.instance.GetSkyFloat("fogEndDistance"),
                effectStrength = 1,
            };
        }
    }
}
