using Garrato;
using UnityEngine;

namespace Garrato.Utilities
{
    /// <summary>
    /// Keeps emitted particles pinned to randomly chosen vertices of a skinned mesh, re-baking the
    /// pose each frame so they follow the animation.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    [ExecuteAlways]
    public class MeshParticles : MonoBehaviour
    {
        public SkinnedMeshRenderer renderer;
        public ParticleSystem particleSystem;
        public int spawnCount = 100;

        private Mesh mesh;
        private int[] particleIndices;
        private ParticleSystem.Particle[] particleBuffer;


        /// <summary>
        /// Each call replaces all particles and picks new vertices; spawnCount must not be
        /// negative, since it sizes the arrays.
        /// </summary>
        public void SpawnParticles()
        {
            // Clear out any old particles
            particleSystem.SetParticles(new ParticleSystem.Particle[0]);

            // Bake the current pose
            mesh = new Mesh();
            renderer.BakeMesh(mesh);

            // Set up our buffer
            particleBuffer = new ParticleSystem.Particle[spawnCount];

            // We store the vertex index for each particle too
            particleIndices = new int[spawnCount];

            // For each particle, link it up to a vertice
            // This happens once - so particles don't change vertice indices
            for (int i = 0; i < spawnCount; i++)
            {
                // Range with int bounds excludes the max, so indices stay within 0..vertexCount-1.
                particleIndices[i] = UnityEngine.Random.Range(0, mesh.vertexCount);
            }

            // Actually emit particles
            particleSystem.Emit(spawnCount);

            // Update particle positions and direction
            UpdateParticlePositions();
        }

        /// <summary>
        /// ExecuteAlways means this also runs in edit mode, so particles appear without entering
        /// play.
        /// </summary>
        private void OnEnable()
        {
            SpawnParticles();
        }

        private void Update()
        {
            // The per-frame update is skipped when references are missing, but SpawnParticles on
            // enable assumes both are set.
            if (particleSystem == null || renderer == null) return;

            UpdateParticlePositions();
        }

        /// <summary>
        /// Particle i is matched to particleIndices[i], so particles beyond spawnCount are never
        /// repositioned.
        /// </summary>
        private void UpdateParticlePositions()
        {
            // Bake a mesh from the skinned mesh renderer, using its current animation state
            renderer.BakeMesh(mesh);

            // Get the current state of our particle buffer
            // The particle system updates a few things, like velocity
            // We don't want to overwrite that - so we only change the position and rotation
            // But we do need to fetch it with this function first
            int numParticles = particleSystem.GetParticles(particleBuffer);

            // For each of our particles
            for (int i = 0; i < particleIndices.Length; i++)
            {
                // Get the vertex index
                int vertex         = particleIndices[i];

                // Convert the vertex into world space
                var worldPos       = this.transform.localToWorldMatrix.MultiplyPoint3x4(mesh.vertices[vertex]);

                // Make it so the particle points away from the origin
                var vertexToCenter = (worldPos - this.transform.position); // offset of the vertex from the object's position

                // Flattening to the horizontal plane makes particles face outward around the
                // vertical axis only; a vertex straight above or below the origin yields a zero
                // vector for LookRotation.
                vertexToCenter.y = 0;

                Vector3 rotation = UnityEngine.Quaternion.LookRotation(vertexToCenter).eulerAngles;

                // Update the buffer values
                particleBuffer[i].rotation3D = rotation;

                // Update the position of the particle based on the new transform.MultiplyPoint3x4(vertex)
                particleBuffer[i].position = worldPos;
            }

            // Set the SetParticles array to our buffer with the modified properties of the particles
            particleSystem.SetParticles(particleBuffer, numParticles);
        }
    }
}
