/*
 * Runs whatever OnDraw delegate is assigned each time DrawGizmos is called, also in edit mode; a
 * null delegate is skipped.
 */
using UnityEngine;
using Drawing;

namespace Garrato
{
    [ExecuteAlways]
    public class DummyGizmoDrawer : MonoBehaviourGizmos
    {
        public System.Action OnDraw;
        void OnEnable()
        {
        }

        public override void DrawGizmos()
        {
            OnDraw?.Invoke();
        }
    }
}
