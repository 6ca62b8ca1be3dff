/*
 * Asset for one kind of cloud. It holds CloudsTimeOfDay entries, each paired with a time value,
 * plus a material, a texture and a maximum cloud count. It also holds FloatRange values for spawn
 * rate, size and speed, each bounded by its attribute's two numbers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Sky
{
    [CreateAssetMenu(menuName = "Garrato/World/Cloud Type")]
    public class CloudType : ScriptableObject
    {
        [System.Serializable]
        public class TimeOfDayContainer
        {
            public CloudsTimeOfDay cloud;
            public float time;
        }

        public List<TimeOfDayContainer> times;

        [Header("Cloud Settings")]
        public Material material;

        public Texture texture;

        public int maxCloudCount;

        [FloatRange(0, 100)] public FloatRange cloudRateOverTime;

        [FloatRange(10, 1000)] public FloatRange cloudSize;

        [FloatRange(0, 100)] public FloatRange moveSpeed;
    }
}
