/*
 * Holds build-time configuration as an Odin-serialized asset: references to master and world data,
 * a build path, named build versions each tied to a world, and a list of component types to strip.
 * GetBuildSettings hands out the statically held instance. StripComponents walks a prefab
 * hierarchy from a given root and either destroys matching components or empties whole objects
 * down to their Transforms.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Single/Build Settings")]
    public class BuildSettings : SerializedScriptableObject
    {
        /// <summary>
        /// Returns the static instance as it is; when it is null an error is logged and null is
        /// still returned, so callers must handle a null result.
        /// </summary>
        public static BuildSettings GetBuildSettings()
        {
            if(buildSettings != null)
            {
                return buildSettings;
            }

            if(buildSettings == null)
            {
                Debug.LogError("BuildSettings file is missing! This could cause huge issues!");
            }

            return buildSettings;
        }

        private static BuildSettings buildSettings;
        [Header("References")]
        public GarratoMasterData masterData;
        public WorldData worldData;

        [Header("Build Settings")]
        public string buildPath;
        [Tooltip("Strips components from cell prefabs")]
        public bool enableComponentStripping;
        /// <summary>
        /// Unity's serializer cannot store System.Type, so NonSerialized keeps this list away from
        /// it and OdinSerialize has Odin write it instead.
        /// </summary>
        [NonSerialized, OdinSerialize, Tooltip("These types will be stripped from cell and distant prefabs in both editor and build")]
        public List<StripComponent> stripComponents; 

        public List<BuildVersion> versions; 

        public void StripComponents(GameObject root)
        {
            foreach (StripComponent com in stripComponents)
            {
                if (com != null && com.type != null)
                {
                    // Matches are gathered before anything is destroyed, so an entry can already
                    // be gone by the time it is visited; destroyed Unity objects compare equal to
                    // null, which the check below catches.
                    Component[] comps = root.GetComponentsInChildren(com.type);
                    foreach (Component co in comps)
                    {
                        if (co != null && co.gameObject != null)
                        {
                            if (com.stripEntireObject)
                            {
                                // The GameObject and its Transform hierarchy are kept; only every
                                // other component on it and on its children is removed.
                                GameObject toDelete = co.gameObject;
                                //Remove components as dependany for 4 times to remove all possible components
                                for (int i = 0; i < 4; i++)
                                {
                                    Component[] components = toDelete.GetComponentsInChildren(typeof(Component));
                                    foreach (Component component in components)
                                    {
                                        if (component != null && !(component is Transform))
                                        {
                                            DestroyImmediate(component);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Only the matching component goes, leaving its GameObject and
                                // sibling components in place.
                                DestroyImmediate(co);
                            }
                        }
                    }
                }
            }
        }

        [System.Serializable]
        public class BuildVersion
        {
            public string versionName;
            public WorldData world;
        }

        [System.Serializable]
        public class StripComponent
        {
            public Type type;
            public bool stripEntireObject;
        }
    }
}
