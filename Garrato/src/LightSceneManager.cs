using Garrato;
using UnityEngine;
using UnityEngine.Rendering;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Garrato
{
    [ScanClassForReload]
    public class LightSceneManager : WorldSingleton<LightSceneManager>
    {
        private Light[] lights = new Light[0];

        protected override void Awake()
        {
            base.Awake();
            WorldManager.instance.OnCellLoad -= OnCellLoad;
            WorldManager.instance.OnCellLoad += OnCellLoad;
            OnCellLoad();
        }

        private void OnCellLoad()
        {
            lights = FindObjectsOfType<Light>();
        }

        float GetLumin(Color color)
        {
            return color.r * 0.3f + color.g * 0.59f + color.b * 0.11f;
        }

        public float GetBrightnessOfPoint(Vector3 position, bool doShadows)
        {
            float brightnessAdd = RPGBalance.Instance.ambientBrightnessCurve.Evaluate(TimeManager.Instance.GetTime());
            for (int i = 0; i < lights.Length; i++)
            {
                if (lights[i] == null) continue;
                if (lights[i].type != LightType.Point) continue;

                float dist = Vector3.Distance(position, lights[i].transform.position);
                if (dist > lights[i].range) continue;


                if (doShadows)
                {
                    if (Physics.Raycast(new Ray(position, lights[i].transform.position - position), dist,
                            GarratoGame.GetStaticLayers(), queryTriggerInteraction: QueryTriggerInteraction.Ignore)) continue;
                }

                float lumin = GetLumin(lights[i].color) * lights[i].intensity;
                brightnessAdd += (1f - dist / lights[i].range) * lumin * RPGBalance.Instance.aiPerLightIntensity;
            }

            return brightnessAdd;
        }
    }
}
