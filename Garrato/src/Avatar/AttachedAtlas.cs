/*
 * Owns one MaterialAtlas. Replacing it, or destroying this component, destroys the held atlas,
 * while DetachAtlasWithoutDestroying drops the reference so the atlas survives.
 */
using UnityEngine;

namespace Garrato.Avatar
{
    public class AttachedAtlas : MonoBehaviour
    {
        MaterialAtlas attachedAtlas;

        public void DetachAtlasWithoutDestroying()
        {
            attachedAtlas = null;
        }

        public void SetAtlas(MaterialAtlas atlas)
        {
            if (attachedAtlas != null)
                attachedAtlas.Destroy();
            
            attachedAtlas = atlas;
        }

        void OnDestroy()
        {
            if (attachedAtlas != null)
                attachedAtlas.Destroy();
        }
    }
}
