/*
 * Collects InteriorVolume components and publishes one box per volume to global shader properties.
 * The arrays are rebuilt whenever a volume is added or removed. If no manager exists, Instance
 * creates a new GameObject carrying one; Start also stores a manager placed in the scene as the
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload]
    public class InteriorManager : MonoBehaviour
    {
        [ClearOnReload]
        static InteriorManager instance;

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

        /// <summary>
        /// Created lazily by RegisterVolume or UnregisterVolume; stays null until one of them runs.
        /// </summary>
        List<InteriorVolume> volumes;

        void Start()
        {
            instance = this;
        }

        public void RegisterVolume(InteriorVolume volume)
        {
            if(volumes == null)
            {
                volumes = new List<InteriorVolume>();
            }

            // Duplicates are ignored, so the shader data is rebuilt only when the set of volumes
            // actually changes.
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

        void BuildShaderData()
        {
            // Each volume's first box, in world space: its centre, size and rotation.
            var positions = new Vector4[volumes.Count];
            var sizes = new Vector4[volumes.Count];
            var rots = new Vector4[volumes.Count];

            for (int i = 0; i < volumes.Count; i++)
            {
                // A volume with no box collider gets a zero-size box at its transform's position.
                var box = volumes[i].boxColliders.Count > 0 ? volumes[i].boxColliders[0] : System.Tuple.Create(Vector3.zero, Vector3.zero);
                positions[i] = volumes[i].transform.TransformPoint(box.Item1);
                // Size is scaled per axis by lossyScale; for example, size (2,1,2) with scale
                // (3,3,3) gives (6,3,6).
                sizes[i] = Vector3.Scale(box.Item2, volumes[i].transform.lossyScale);
                var r = volumes[i].transform.rotation;
                // The rotation is stored as the quaternion's x, y, z and w.
                rots[i] = new Vector4(r.x, r.y, r.z, r.w);
            }

            Debug.Log(volumes.Count);

            Shader.SetGlobalFloat("_SnowVolumeCount", volumes.Count);

            // With zero volumes only the count is set, so shaders see a count of 0 while the
            // earlier array values stay in place.
            if(volumes.Count > 0)
            {
                Shader.SetGlobalVectorArray("_SnowVolumePositions", positions);
                Shader.SetGlobalVectorArray("_SnowVolumeSize", sizes);
                Shader.SetGlobalVectorArray("_SnowVolumeRotations", rots);
            }
        }
    }
}
