/*
 * Turns the object's MeshRenderer on whenever it is enabled in play mode. The component also runs
 * in edit mode, where OnEnable fires but changes nothing.
 */
using UnityEngine;

namespace Garrato.FoliageV2
{
    [ExecuteAlways]
    public class EditorTreeHider : MonoBehaviour
    {
        private void OnEnable()
        {
            UpdateValue();
        }

        public void UpdateValue()
        {
            MeshRenderer r = GetComponent<MeshRenderer>();

            if (r != null)
                if(Application.isPlaying)
                    r.enabled = true;
        }
    }
}
