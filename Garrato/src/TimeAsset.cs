/*
 * Asset that stores a world time with a display name, created from the Garrato/Time menu.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Time")]
    public class TimeAsset : ScriptableObject
    {
        public string friendlyName;
        public WorldTime time;
    }
}
