/*
 * Asset that, when triggered for a character, instantiates each listed prefab at a named bone of
 * that character's avatar, and can copy the bone's rotation and local scale and parent the
 * instance to it. Entries without a prefab are skipped. An entry whose bone is missing is skipped
 * too, logging an error only when the entry is not marked optional.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Animation
{
    [CreateAssetMenu(menuName = "Garrato/Animation/Prop Event Data")]
    public class SpawnPrefabsAnimationEvent : ScriptableObject, IAnimationEventAsset
    {
        public List<SpawnObject> spawnObjects;

        [Serializable]
        public class SpawnObject
        {
            public string bone;
            public GameObject prefab;
            public bool alignRotation = true;
            [Tooltip("If false, will throw an error if bone cannot be found")]
            public bool optional = true;
    
            public bool alignToScale;
            public bool attachToTransform;
        }

        public void TriggerEvent(CharacterBase character)
        {
            foreach (var spawnObj in spawnObjects)
            {
                //if no prefab, continue
                if(spawnObj.prefab == null) continue;

                //get bone for child attachment
                Transform bone = character.avatar.FindBone(spawnObj.bone);
                if (bone == null)
                {
                    //log an error if not optional, then continue to next object
                    if (!spawnObj.optional) Debug.LogError("Could not find bone " + spawnObj.bone + " on character " + character.characterData.name, character.gameObject);
                    continue;
                }

                //spawn and attach object
                var instance = GameObject.Instantiate(spawnObj.prefab);
                instance.transform.position = bone.position;
                if (spawnObj.alignRotation) instance.transform.rotation = bone.rotation;
                // The bone's local scale is copied, not its world scale.
                if (spawnObj.alignToScale) instance.transform.localScale = bone.localScale;
                // Assigning parent keeps the world position, rotation and scale already set, so
                // the instance stays where it was placed.
                if(spawnObj.attachToTransform) instance.transform.parent = bone;
            }
        }
    }
}
