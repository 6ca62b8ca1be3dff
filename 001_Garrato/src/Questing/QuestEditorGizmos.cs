using UnityEngine;
using Sirenix.OdinInspector;
using ReflectionCache;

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
