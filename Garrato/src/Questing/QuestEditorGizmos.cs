/*
 * Declares a component whose Update body is empty, so it does no per-frame work.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Garrato.Reflection;

namespace Garrato.Questing
{
    [ScanClassForReload]
    public class QuestEditorGizmos : MonoBehaviourSingleton<QuestEditorGizmos>
    {
        private void Update()
        {
        }
    }
}
