/*
 * Action that copies a world position into saveAsPosition from the first non-null source, checked
 * in the order component, transform, gameObject.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Garrato.AI.Nodes
{
    [Category("AI")]
    [Name("Get Transform Position")]
    public class GetTransformPosition : ActionTask
    {
        public BBParameter<Component> component = new();
        public BBParameter<Transform> transform = new();
        public BBParameter<GameObject> gameObject = new();

        public BBParameter<Vector3> saveAsPosition = new();

        protected override void OnExecute()
        {
            if (component.value != null)
                saveAsPosition.value = component.value.transform.position;
            else if (transform.value != null)
                saveAsPosition.value = transform.value.position;
            else if (gameObject.value != null)
                saveAsPosition.value = gameObject.value.transform.position;

            // Succeeds even when all three sources are null, in which case saveAsPosition keeps
            // its previous value.
            EndAction(true);
        }
    }
}
