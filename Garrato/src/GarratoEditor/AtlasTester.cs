/*
 * Test component that packs the listed textures into one atlas and stores the packed texture in
 * output.
 */
namespace GarratoEditor {
    using UnityEngine;
    using Garrato;
    using System.Collections.Generic;

    public class AtlasTester : MonoBehaviour {
        public List<Texture2D> textures;
        public Texture2D output;

        public void PackTextures() {
            var atlas = new TextureAtlas();
            atlas.PackTextures(textures.ToArray());
            output = atlas.PackedTexture;
        }
    }
}
