/*
 * Asset holding one NPC group, so weighted entries can share it.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Spawn/NPC Random Spawner Group Preset")]
    public class NPCRandomSpawnerGroupPreset : ScriptableObject
    {
        public NPCRandomSpawnerGroup group;
    }
}
