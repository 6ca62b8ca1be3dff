/*
 * Asset holding a full spawn list, usable by spawners or as additional presets.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Spawn/NPC Random Spawner Preset")]
    public class NPCRandomSpawnerPreset : ScriptableObject
    {
        public NPCRandomSpawnerList list;
    }
}
