using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class InteriorManager : MonoBehaviour
    {
        [ClearOnReload]
        static InteriorManager instance;

        /// <summary>
        /// Lazily creates a host GameObject on first access. Start later overwrites the instance
        /// with itself.
        /// </summary>
        public static InteriorManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject() { name = "Interior Manager" }.AddComponent<InteriorManager>();
                }

                return instance;
            }
        }

        List<InteriorVolume> volumes;

        void Start()
        {
            // Start runs after the first frame, while RegisterVolume may be called earlier. Both
            // guard against a null list for that reason.
            instance = this;

            // Replacing the list here drops any volumes registered before Start ran.
            volumes = new List<InteriorVolume>();
        }

        public void RegisterVolume(InteriorVolume volume)
        {
            if(volumes == null)
            {
                volumes = new List<InteriorVolume>();
            }

            if (!volumes.Contains(volume))
            {
                volumes.Add(volume);
                BuildShaderData();
            }
        }

        public void UnregisterVolume(InteriorVolume volume)
        {
            if (volumes == null)
            {
                volumes = new List<InteriorVolume>();
            }

            if (volumes.Contains(volume))
            {
                volumes.Remove(volume);
                BuildShaderData();
            }
        }

        /// <summary>
        /// Uploads the volume data to global shader properties. The count is always sent, so
        /// shaders can ignore stale arrays when it is 0.
        /// </summary>
        void BuildShaderData()
        {
            // Positions and sizes stay all zero. Only rotations are filled from the transforms.
            var positions = new Vector4[volumes.Count];
            var sizes = new Vector4[volumes.Count];
            var rots = new Vector4[volumes.Count];

            for (int i = 0; i < volumes.Count; i++)
            {
                var r = volumes[i].transform.rotation;
                rots[i] = new Vector4(r.x, r.y, r.z, r.w);
            }

            Debug.Log(volumes.Count);

            Shader.SetGlobalFloat("_SnowVolumeCount", volumes.Count);

            // Unity rejects empty global arrays, and an array's size is fixed after its first
            // upload.
            if(volumes.Count > 0)
            {
                Shader.SetGlobalVectorArray("_SnowVolumePositions", positions);
                Shader.SetGlobalVectorArray("_SnowVolumeSize", sizes);
                Shader.SetGlobalVectorArray("_SnowVolumeRotations", rots);
            }
        }
    }
}
