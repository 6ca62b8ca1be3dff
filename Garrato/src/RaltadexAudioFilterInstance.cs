/*
 * Tracks one game object and the components added to it so they can be removed later. Attach first
 * detaches any current target, destroying its components; Detach destroys the stored components,
 * clears both fields, and only clears them when nothing is attached.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Garrato
{
    public class RaltadexAudioFilterInstance
    {
        private GameObject currentGameObject;
        private List<Component> currentComponents;

        public bool IsAttached(GameObject gameObject)
        {
            return currentGameObject == gameObject;
        }

        public void Attach(GameObject gameObject, List<Component> components)
        {
            if (currentGameObject != null)
            {
                Detach();
            }
            currentGameObject = gameObject;
            currentComponents = components;
        }
        
        public void Detach()
        {
            if (currentComponents != null)
            {
                foreach (var currentComponent in currentComponents)
                {
                    Object.Destroy(currentComponent);
                }
            }
            currentGameObject = null;
            currentComponents = null;
        }
    }
}
