/*
 * Keeps one scene-wide registry of generated MaterialAtlas objects so that mesh sets sharing
 * materials reuse an atlas instead of building a new one. Instance creates a host GameObject on
 * first access, and GetOrCreateAtlas first searches the registry by material before calling the
 * supplied generate function and registering its result. Destroying the component releases every
 * registered atlas's Unity objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainReloadHelper.Attributes;
using UnityEngine;

namespace Garrato {
    [ScanClassForReload]
    public class MaterialAtlasCache : MonoBehaviour
    {
        [ClearOnReload] private static MaterialAtlasCache _instance;

        public static MaterialAtlasCache Instance
        {
            get
            {
                // Lazily creates a GameObject with this component, whose Awake also assigns the
                // instance.
                if (_instance == null)
                {
                    GameObject gameObject = new GameObject() {name = "Material Atlas Cache"};
                    _instance = gameObject.AddComponent<MaterialAtlasCache>();
                }

                return _instance;
            }
            set { _instance = value; }
        }

        public List<MaterialAtlas> atlases;
        public int numberOfAtlases;

        /// <summary>
        /// Frees each atlas's texture, material and cloned meshes, then empties the list.
        /// </summary>
        private void OnDestroy()
        {
            if (atlases == null)
            {
                return;
            }
            foreach (MaterialAtlas atlas in atlases)
            {
                atlas.Destroy();
            }
            
            atlases = new List<MaterialAtlas>();
        }

        private void Awake()
        {
            Instance = this;
            // Resets the counter but leaves any existing atlases list as it is.
            numberOfAtlases = 0;
        }

        /// <summary>
        /// Registers the result of generate only when no existing atlas covers every requested
        /// material.
        /// </summary>
        public static MaterialAtlas GetOrCreateAtlas(List<MaterialAtlas.AtlasMesh> meshes, Func<List<MaterialAtlas.AtlasMesh>, MaterialAtlas> generate)
        {
            MaterialAtlas atlas = GetAtlas(meshes);
            if (atlas == null)
            {
                atlas = generate.Invoke(meshes);
                AddAtlas(atlas);
            }
            else
            {
                Debug.Log("Loading Atlas");
            }

            return atlas;
        }

        public static MaterialAtlas GetAtlas(List<MaterialAtlas.AtlasMesh> meshes)
        {
            List<AtlasMat> mats = new List<AtlasMat>();
            foreach (MaterialAtlas.AtlasMesh atlasMesh in meshes)
            {
                // Contains uses Equals, so equal materials are listed once; a null entry in meshes
                // throws here.
                if (!mats.Contains(atlasMesh.mat))
                {
                    mats.Add(atlasMesh.mat);
                }
            }
            
            return GetAtlas(mats);
        }

        public static void AddAtlas(MaterialAtlas atlas)
        {
            if (Instance.atlases == null)
            {
                Instance.atlases = new List<MaterialAtlas>();
            }

            // The same atlas object is neither counted nor added twice.
            if (Instance.atlases.Contains(atlas))
            {
                return;
            }
            Instance.numberOfAtlases++;
            
            Instance.atlases.Add(atlas);
        }

        public static MaterialAtlas GetAtlas(List<AtlasMat> mats)
        {
            // An empty registry has no match, so it returns null after creating the list.
            if (Instance.atlases == null)
            {
                Instance.atlases = new List<MaterialAtlas>();
                return null;
            }
            
            foreach (MaterialAtlas atlas in Instance.atlases)
            {
                // An atlas serves only meshes whose materials it packed.
                if (atlas.atlassedRects != null && mats.TrueForAll(mat => atlas.atlassedRects.Keys.Any(mesh => mesh.mat.Equals(mat))))
                    return atlas;
            }

            return null;
        }
    }
}
