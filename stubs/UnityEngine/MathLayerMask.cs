// Stand-in for Unity's LayerMask and its layer-name table (the host registers names via StandIn.Layers).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [JsonProperty("value")] int m_Mask;

        [JsonIgnore] public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// The name table here is StandIn.Layers, which Set and Clear can change at run time,
        /// built-in layers included. Unity reads layer names from the project's Tags and Layers
        /// settings instead.
        /// </summary>
        public static string LayerToName(int layer) => StandIn.Layers.Get(layer);
        public static int NameToLayer(string layerName) => StandIn.Layers.Find(layerName);
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        public override string ToString() => m_Mask.ToString();
    }
}

namespace UnityEngine.StandIn
{
    // The 32 layer names of the project (Unity's Tags and Layers settings). Unknown names give -1.
    public static class Layers
    {
        static readonly string[] names = new string[32];
        static readonly object gate = new object();

        static Layers()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
        }

        public static void Set(int index, string name)
        {
            if (index < 0 || index >= 32) throw new ArgumentOutOfRangeException(nameof(index), "Layer index must be 0..31");
            lock (gate) names[index] = string.IsNullOrEmpty(name) ? null : name;
        }
        public static string Get(int index)
        {
            if (index < 0 || index >= 32) return "";
            lock (gate) return names[index] ?? "";
        }
        public static int Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            lock (gate)
                for (int i = 0; i < 32; i++) if (names[i] == name) return i;
            return -1;
        }
        public static void Clear()
        {
            lock (gate) for (int i = 0; i < 32; i++) names[i] = null;
        }
    }
}
