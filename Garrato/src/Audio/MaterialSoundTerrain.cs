using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Audio
{
    /// <summary>
    /// Footstep material for a terrain: the sound list holds one MaterialSound per terrain paint
    /// layer, and the layer painted most strongly under the foot decides the sound. Terrains
    /// without readable paint (or a single-layer list) use the first entry.
    /// </summary>
    public class MaterialSoundTerrain : MaterialSoundObject
    {
        public MaterialSoundList soundList;

        private Terrain unityTerrain;

        protected override bool ShowMaterialSlot()
        {
            return false;
        }

        public override List<RaltadexAudioClip> GetFootstep(MaterialSound external, Vector3 position)
        {
            MaterialSound ground = GetMaterialAt(position);
            if (external == null || ground == null) return null;

            MaterialSound.MaterialInteraction interaction = ground.GetInteraction(external);
            return interaction?.sounds;
        }

        /// <summary>
        /// The material sound of the dominant paint layer at the world position, or null when the
        /// list is empty.
        /// </summary>
        public MaterialSound GetMaterialAt(Vector3 position)
        {
            if (soundList == null || soundList.materialSounds == null || soundList.materialSounds.Count == 0)
                return material;

            int layer = GetDominantLayer(position);
            if (layer < 0 || layer >= soundList.materialSounds.Count) layer = 0;
            return soundList.materialSounds[layer];
        }

        private int GetDominantLayer(Vector3 position)
        {
            if (unityTerrain == null) unityTerrain = GetComponent<Terrain>();
            if (unityTerrain == null || unityTerrain.terrainData == null) return 0;

            TerrainData data = unityTerrain.terrainData;
            if (data.alphamapLayers <= 1 || data.size.x <= 0f || data.size.z <= 0f) return 0;

            // World position to alphamap texel.
            Vector3 local = position - unityTerrain.GetPosition();
            int x = Mathf.Clamp(Mathf.FloorToInt(local.x / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt(local.z / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1);

            float[,,] weights = data.GetAlphamaps(x, z, 1, 1);
            int best = 0;
            float bestWeight = float.MinValue;
            for (int i = 0; i < weights.GetLength(2); i++)
            {
                if (weights[0, 0, i] > bestWeight)
                {
                    bestWeight = weights[0, 0, i];
                    best = i;
                }
            }
            return best;
        }
    }
}
