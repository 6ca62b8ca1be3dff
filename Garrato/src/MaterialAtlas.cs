/*
 * Packs the textures of several materials into one shared atlas texture and material, and remaps
 * mesh UVs into each material's region of it. Generate collects one MaterialData per distinct
 * AtlasMesh, packs them with MaxRectsBinPack, and grows the canvas until every texture fits. It
 * copies the tinted pixels into mainTex and stores each entry's rect, scaled to 0..1, in
 * atlassedRects. ApplyMaterial then reads those rects, so it must run after Generate. It clones
 * each mesh and rescales its UVs, keeping the clones so that GetGeneratedMesh and Destroy can
 * reach them.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Design;
using Unity.Jobs;
using UnityEngine;
using Unity.Profiling;

namespace Garrato
{
    public class MaterialAtlas
    {
        private static readonly ProfilerMarker generateAtlasMarker = new ProfilerMarker("Generate Atlas");
        
        
        /// <summary>
        /// When set, GetBaseMaterial uses this as the template for atlasMaterial, in play mode and
        /// in the editor.
        /// </summary>
        public Material overrideMaterial;

        private List<AtlasMat.MaterialData> createdMaterialDatas = new List<AtlasMat.MaterialData>();

        /// <summary>
        /// Rects are scaled to 0..1 of the atlas size and keyed by the AtlasMesh objects of the
        /// last Generate call; each call replaces the whole dictionary.
        /// </summary>
        public Dictionary<AtlasMesh, Rect> atlassedRects;

        /// <summary>
        /// Created at startWidth x startHeight on first use and then resized in place by
        /// PackTextures, so atlasMaterial keeps pointing at the same object.
        /// </summary>
        protected Texture2D mainTex;

        public Material atlasMaterial;

        /// <summary>
        /// Starting canvas size in pixels; PackTextures doubles one side at a time from here until
        /// all textures fit.
        /// </summary>
        private int startWidth = 50;
        private int startHeight = 50;

        /// <summary>
        /// Pixel limit on either side of the atlas, checked by PackTextures before each packing
        /// attempt.
        /// </summary>
        private int maxSize = 5000;

        /// <summary>
        /// Multiplies every channel, alpha included, in place.
        /// </summary>
        public static void MultiplyColors(Color[] array, Color color)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] *= color;
            }
        }

        public static void MultiplyMaskedColors(Color[] array, Color[] mask, Color color)
        {
            for (int i = 0; i < array.Length; i++)
            {
                Color colorInMask;
                // Only pixels whose mask is pure white (r, g and b exactly 1) are tinted; pixels
                // past the end of a shorter mask stay unchanged.
                if (i < mask.Length && (colorInMask = mask[i]).r == 1 && colorInMask.g == 1 &&
                    colorInMask.b == 1)
                {
                    Color colorInArray = array[i];
                    // The three-argument Color constructor sets alpha to 1, so tinted pixels lose
                    // their original alpha.
                    array[i] = new Color(colorInArray.r * color.r, colorInArray.g * color.g, colorInArray.b * color.b);
                }
            }
        }

        /// <summary>
        /// No Equals or GetHashCode override is shown, so the dictionary and the duplicate check in
        /// GenerateAtlases compare these objects by reference, not by mesh or material.
        /// </summary>
        [System.Serializable]
        public class AtlasMesh
        {
            public Mesh mesh;
            public AtlasMat mat;
        }

        /// <summary>
        /// Pairs a source mesh with its UV-remapped clone, so the clone can be looked up later and
        /// destroyed.
        /// </summary>
        [System.Serializable]
        public class GeneratedAtlasMesh
        {
            public Mesh originalMesh;
            public Mesh modifiedMesh;
            public AtlasMat mat;

            /// <summary>
            /// Check if this mesh is the same as some other atlas mesh (meshid+material)
            /// </summary>
            /// <param name="otherAtlasMesh"></param>
            /// <returns></returns>
            public bool MatchesAtlasMesh(AtlasMesh otherAtlasMesh)
            {
                if (otherAtlasMesh.mesh == originalMesh && otherAtlasMesh.mat.Equals(mat))
                {
                    return true;
                }

                return false;
            }
        }

        private List<GeneratedAtlasMesh> cachedGeneratedMeshes = new List<GeneratedAtlasMesh>();

        /// <summary>
        /// Linear search that returns the clone of the first cached entry made from this mesh, or
        /// null if none exists.
        /// </summary>
        public Mesh GetGeneratedMesh(Mesh originalMesh)
        {
            foreach (GeneratedAtlasMesh generatedAtlasMesh in cachedGeneratedMeshes)
            {
                if (generatedAtlasMesh.originalMesh == originalMesh)
                {
                    return generatedAtlasMesh.modifiedMesh;
                }
            }

            return null;
        }

        /// <summary>
        /// Releases the atlas texture, the material and every cloned mesh that ApplyMaterial made.
        /// </summary>
        public void Destroy()
        {
            DestroyObject(mainTex);
            DestroyObject(atlasMaterial);

            foreach (GeneratedAtlasMesh generatedAtlasMesh in cachedGeneratedMeshes)
            {
                DestroyObject(generatedAtlasMesh.modifiedMesh);
            }
        }

        /// <summary>
        /// Unity allows only DestroyImmediate outside play mode; in play mode Destroy defers
        /// removal to the end of the frame.
        /// </summary>
        private void DestroyObject(UnityEngine.Object objectToDestroy)
        {
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(objectToDestroy);
                return;
            }

            UnityEngine.Object.DestroyImmediate(objectToDestroy);
        }

        /// <summary>
        /// Generate the material from a list of atlas meshes (containing the materials we are going to stitch together)
        /// </summary>
        /// <param name="meshes"></param>
        public virtual void Generate(List<AtlasMesh> meshes, bool forceGenerate = false)
        {
            using (generateAtlasMarker.Auto())
            {
                // Generate the atlas
                GenerateAtlases(meshes);
            }
        }

        /// <summary>
        /// The returned array follows the order of the list passed in.
        /// </summary>
        public Rect[] GetRects(List<AtlasMesh> meshes)
        {
            Rect[] rects = new Rect[meshes.Count];
            for (int i = 0; i < meshes.Count; i++)
            {
                rects[i] = GetRect(meshes[i]);
            }

            return rects;
        }

        /// <summary>
        /// An entry of the last Generate call has its own rect; another mesh, as a cached atlas is
        /// asked for, gets the rect packed for its material.
        /// </summary>
        private Rect GetRect(AtlasMesh mesh)
        {
            // If the mesh is not a key, the lookup falls back to the first entry with an equal
            // material; First throws if no entry matches, and a null atlassedRects (no Generate
            // yet) throws too.
            return atlassedRects.TryGetValue(mesh, out Rect rect) ? rect : atlassedRects.First(entry => entry.Key.mat.Equals(mesh.mat)).Value;
        }

        /// <summary>
        /// Mutates the caller's list: each non-null entry's mesh field is replaced with a clone
        /// whose UVs point into the atlas.
        /// </summary>
        public void ApplyMaterial(List<AtlasMesh> meshes)
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                AtlasMesh atlasMesh = meshes[i];
                if (atlasMesh == null || atlasMesh.mesh == null)
                {
                    continue;
                }

                GeneratedAtlasMesh generatedAtlasMesh = new GeneratedAtlasMesh();
                generatedAtlasMesh.mat = atlasMesh.mat;
                generatedAtlasMesh.originalMesh = atlasMesh.mesh;

                // The source mesh is left untouched; only the clone is remapped and cached.
                atlasMesh.mesh = UnityEngine.Object.Instantiate(atlasMesh.mesh);
                atlasMesh.mesh.name = "Avatar Mesh Reference";

                // This still finds the rect after the mesh swap above, because the dictionary key
                // is the AtlasMesh object, not its mesh field.
                ModifyUVs(atlasMesh.mesh, GetRect(meshes[i]));
                generatedAtlasMesh.modifiedMesh = atlasMesh.mesh;
                cachedGeneratedMeshes.Add(generatedAtlasMesh);
            }
        }

        /// <summary>
        /// A null entry is skipped, and a repeat of the same object is packed only once.
        /// </summary>
        private void GenerateAtlases(List<AtlasMesh> meshes)
        {
            // Create Resource Storage if not exist
            if (mainTex == null)
            {
                mainTex = new Texture2D(startWidth, startHeight, TextureFormat.RGBA32, false);
                mainTex.name = "Avatar Atlas Texture";
            }

            mainTex.filterMode = FilterMode.Point;

            // Gather Textures
            List<AtlasMat> mats = new List<AtlasMat>();
            List<AtlasMat.MaterialData> materials = new List<AtlasMat.MaterialData>();

            List<AtlasMesh> availableMeshes = new List<AtlasMesh>();
            foreach (AtlasMesh atlasMesh in meshes)
            {
                if (atlasMesh == null)
                {
                    continue;
                }
                bool matchesMesh = false;
                for (int i = 0; i < availableMeshes.Count; i++)
                {
                    if (availableMeshes[i].Equals(atlasMesh))
                    {
                        matchesMesh = true;
                    }
                }

                if (!matchesMesh)
                {
                    availableMeshes.Add(atlasMesh);
                    mats.Add(atlasMesh.mat);
                    // The index i in availableMeshes, materials and the packed rect array all
                    // refer to the same entry, which the loop at 224 relies on.
                    AtlasMat.MaterialData materialData = atlasMesh.mat.CollectMaterialData();
                    createdMaterialDatas.Add(materialData);
                    materials.Add(materialData);
                }
            }

            Rect[] atlassedRectsArray = PackTextures(mainTex, materials.ToArray(), mainTex.width, mainTex.height, maxSize);
            // Pixels written by SetPixels in PackTextures reach the GPU only after Apply.
            mainTex.Apply();

            atlassedRects = new Dictionary<AtlasMesh, Rect>();
            for (int i = 0; i < availableMeshes.Count; i++)
            {
                atlassedRects[availableMeshes[i]] = atlassedRectsArray[i];
            }

            // Subclass hook; it receives the deduplicated list, whose order matches the rects
            // array.
            CreateExtraTextures(availableMeshes, atlassedRectsArray, new Vector2Int(mainTex.width, mainTex.height));


            // Create Material
            if (atlasMaterial == null)
            {
                atlasMaterial = UnityEngine.Object.Instantiate(GetBaseMaterial());
                atlasMaterial.SetTexture("_MainTex", mainTex);
                ApplyExtraValuesToMaterial(meshes);
            }
        }

        /// <summary>
        /// Extra method to create/generate textures that need to be created (for example normalmaps, etc)
        /// </summary>
        /// <param name="meshes"></param>
        /// <param name="rects"></param>
        /// <param name="size"></param>
        protected virtual void CreateExtraTextures(List<AtlasMesh> meshes, Rect[] rects, Vector2Int size)
        {

        }

        /// <summary>
        /// Apply the extra textures created into this material
        /// </summary>
        /// <param name="meshes"></param>
        protected virtual void ApplyExtraValuesToMaterial(List<AtlasMesh> meshes)
        {
            atlasMaterial.SetFloat("_Glossiness", 0);
            atlasMaterial.SetFloat("_Metallic", 0);
        }

        /// <summary>
        /// Returns null in edit mode when no override is set.
        /// </summary>
        protected virtual Material GetBaseMaterial()
        {
            if (overrideMaterial != null)
            {
                return overrideMaterial;
            }
            if (Application.isPlaying)
            {
                return GarratoMasterData.Instance.characterAtlasMaterial;
            }

            return null;
        }

        /// <summary>
        /// Maps UVs into the rect: uv * size + offset, e.g. rect (0.5, 0, 0.5, 1) turns uv (0.5,
        /// 0.5) into (0.75, 0.5).
        /// </summary>
        private void ModifyUVs(Mesh mesh, Rect rect)
        {
            Vector2[] uvs = mesh.uv;
            for (int i = 0; i < uvs.Length; i++)
            {
                uvs[i] *= new Vector2(rect.width, rect.height);
                uvs[i] += new Vector2(rect.x, rect.y);
            }

            mesh.uv = uvs;
        }

        /// <summary>
        /// Builds a fresh buffer in which every pixel starts as (0,0,0,0) and fills each rect with
        /// its colour; the caller must call Apply on the texture.
        /// </summary>
        protected void CreateSimpleMap(Texture2D texture, Rect[] rects, Color[] colors, bool forceDraw = false)
        {
            Color[] colorsInTexture = new Color[texture.width * texture.height];

            for (int i = 0; i < rects.Length; i++)
            {
                if (!forceDraw)
                {
                    // A colour equal to default (0,0,0,0) is left blank unless forceDraw is true.
                    if (colors[i] == new Color())
                    {
                        continue;
                    }
                }

                // Converts the 0..1 rect to pixels, e.g. (0.5, 0, 0.5, 1) on 100x50 fills x
                // 50..99, y 0..49.
                Rect rect = new Rect(rects[i].x * texture.width, rects[i].y * texture.height,
                    rects[i].width * texture.width,
                    rects[i].height * texture.height);

                for (int x = (int)rect.x; x < rect.x + rect.width; x++)
                {
                    for (int y = (int)rect.y; y < rect.y + rect.height; y++)
                    {
                        colorsInTexture[(x) + (y) * texture.width] = colors[i];
                    }
                }
            }

            texture.SetPixels(colorsInTexture);
        }

        /// <summary>
        /// The returned rects match the order of materials.
        /// </summary>
        private Rect[] PackTextures(Texture2D texture, AtlasMat.MaterialData[] materials, int width, int height, int maxSize)
        {
            if (width > maxSize && height > maxSize)
            {
                Debug.LogError("Trying to build texture of size (" + width + "," + height + ")");
                return null;
            }
            else if (width > maxSize || height > maxSize)
            {
                int temp = width;
                width = height;
                height = temp;
            }

            // A new packer is built on each attempt, so a retry repacks every material from
            // scratch.
            MaxRectsBinPack packer = new MaxRectsBinPack(width, height, true);
            packer.allowRotations = false;
            Rect[] fittedRects = new Rect[materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                Rect rect = packer.Insert(materials[i].GetWidth(), materials[i].GetHeight(),
                    MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestAreaFit);
                // A zero-sized result for a non-empty texture means it did not fit. The method
                // then retries with the smaller side doubled (width on a tie), e.g. 50x50 ->
                // 100x50 -> 100x100 -> 200x100.
                if (rect.width == 0 || rect.height == 0)
                {
                    if (materials[i].GetWidth() != 0 && materials[i].GetHeight() != 0)
                    {
                        return PackTextures(texture, materials,
                            width * (width <= height ? 2 : 1), height * ((height < width) ? 2 : 1),
                            maxSize);
                    }
                }

                fittedRects[i] = rect;
            }

            // Resized to the final packed size; only pixels inside the packed rects are written
            // below.
            texture.Resize(width, height);
            for (int i = 0; i < materials.Length; i++)
            {
                int rectWidth = (int)fittedRects[i].width;
                int rectHeight = (int)fittedRects[i].height;
                Color[] pixels = materials[i].GetPixels();
                // Runs when the packed width differs from the texture width; the source is then
                // sampled by row and column with y reversed, rather than copied row by row.
                if (rectWidth != materials[i].GetWidth())
                {
                    Color[] pixelsInExtra = new Color[pixels.Length];

                    for (int x = 0; x < rectWidth; x++)
                    {
                        for (int y = 0; y < rectHeight; y++)
                        {
                            // For x = 0, y = 0 this reads index rectHeight - 1, the end of the
                            // first source row of length GetWidth().
                            int pixel = rectHeight - (y + 1) + x * materials[i].GetWidth();
                            Color colorInPixels = pixels[pixel];
                            Color color = materials[i].color;
                            Color color2 = materials[i].color2;
                            // Each pixel is multiplied by both material tints; the three-argument
                            // constructor sets alpha to 1.
                            pixelsInExtra[x + y * rectWidth] = new Color(colorInPixels.r * color.r * color2.r,
                                colorInPixels.g * color.g * color2.g, colorInPixels.b * color.b * color2.b);
                        }
                    }

                    pixels = pixelsInExtra;
                }
                else
                {
                    for (int x = 0; x < rectWidth; x++)
                    {
                        for (int y = 0; y < rectHeight; y++)
                        {
                            Color colorInPixels = pixels[x + y * rectWidth];
                            Color color = materials[i].color;
                            Color color2 = materials[i].color2;
                            pixels[x + y * rectWidth] = new Color(colorInPixels.r * color.r * color2.r,
                                colorInPixels.g * color.g * color2.g, colorInPixels.b * color.b * color2.b);
                        }
                    }
                }

                Rect sub = fittedRects[i];
                texture.SetPixels((int)sub.x, (int)sub.y, (int)sub.width, (int)sub.height, pixels);
                // Scales the pixel rect to 0..1, e.g. (50, 0, 50, 50) in a 100x50 atlas becomes
                // (0.5, 0, 0.5, 1).
                sub.x /= width;
                sub.y /= height;
                sub.width /= width;
                sub.height /= height;
                fittedRects[i] = sub;
            }

            return fittedRects;
        }
    }
}
