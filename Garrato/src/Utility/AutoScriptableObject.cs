/*
 * Holds a list of save locations keyed by asset type, and a helper that picks a name not already
 * used by any of a given set of objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ImGuiNET;
using RG.ImGui;

namespace Garrato.Utility
{
    public class AutoScriptableObject : ScriptableObject
    {
        [Serializable]
        public class ScriptableObjectLocation
        {
            public ScriptableObjectType type;
            public string path;
        }

        public enum ScriptableObjectType
        {
            clothingAsset,
            itemData,
            itemList,
            characterData,
            foliageAsset
        }

        public List<ScriptableObjectLocation> locations;

        public ScriptableObject SaveScriptableObject(ScriptableObject sObject, ScriptableObjectType type,
            string name = null)
        {
            return null;
        }

        /// <summary>
        /// Tries baseName first, then baseName plus a space and the index of the failed attempt.
        /// With objects named "Tree" and "Tree 0", attempt 0 rejects "Tree" and moves to "Tree 0",
        /// attempt 1 rejects that and moves to "Tree 1", and attempt 2 returns "Tree 1". If all 200
        /// attempts fail, it returns null.
        /// </summary>
        public string FindUnusedName(string baseName, UnityEngine.Object[] objects)
        {
            var maxTry = 200;
            int count = 0;
            bool success = false;
            string newName = baseName;
            for (; count < maxTry; count++)
            {
                bool didFind = false;

                foreach (var file in objects)
                {
                    if (file.name == newName)
                    {
                        didFind = true;
                        break;
                    }
                }

                if (didFind)
                {
                    newName = baseName + " " + count.ToString();
                }
                else
                {
                    success = true;
                    break;
                }
            }

            if (success)
            {
                return newName;
            }
            else
            {
                return null;
            }
        }
    }
}
