/*
 * At start, switches off the Aline URP render pass when the build settings disable debug tools;
 * nothing here turns it back on.
 */
using Drawing;
using UnityEngine;

namespace Garrato.UI
{
    public class DebugDrawer : MonoBehaviour
    {
        private void Start()
        {
            if (!MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools)
            {
                AlineURPRenderPassFeature.EnableRendering = false;
            }
        }
    }
}
