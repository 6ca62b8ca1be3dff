/*
 * Asset holding one LevelRange count, created from the Garrato asset menu.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Leveled Count Asset")]
    public class LeveledCountAsset : ScriptableObject
    {
        public LevelRange count;
    }
}
