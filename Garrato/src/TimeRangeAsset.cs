/*
 * Asset pairing a display name with a time range, created from the Garrato/Time Range menu.
 */
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Time Range")]
    public class TimeRangeAsset : ScriptableObject
    {
        public string friendlyName;
        public TimeRange timeRange;
    }
}
