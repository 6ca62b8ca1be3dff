/*
 * Creates a new GameObject on the post-process layer that holds a global Volume with the given
 * profile and priority. The GameObject is optionally parented, and the Volume is returned so
 * callers can set its weight and later destroy its GameObject.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Garrato
{
    public class PostProcessEffectHelper
    {
        public static Volume CreatePostProcessVolume(VolumeProfile profile, float priority, Transform parent = null, string name = null)
        {
            GameObject obj = new GameObject();
            // The default name reads the profile's name, so that path needs a profile.
            obj.name = name != null ? name : "Post Process Effect " + profile.name;
            obj.layer = GarratoGame.postProcessLayer;
            if (parent)
            {
                obj.transform.SetParent(parent);
                // Sets the world position to the origin after parenting, not the local position.
                obj.transform.position = Vector3.zero;
            }

            var volume = obj.AddComponent<Volume>();
            volume.profile = profile;
            volume.isGlobal = true;
            volume.priority = priority;
            return volume;
        }
    }
}
