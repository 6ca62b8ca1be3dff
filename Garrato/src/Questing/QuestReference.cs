/*
 * Asset type, creatable from the editor menu, that holds one string id.
 */
using UnityEngine;

namespace Garrato.Questing
{
    [CreateAssetMenu(menuName = "Garrato/Quest/Quest Reference")]
    public class QuestReference : ScriptableObject
    {
        public string id;

    }
}
