/*
 * Optional time window gating a package; a shared TimeRangeAsset, when set, takes precedence over
 * the inline TimeRange for both display and checks.
 */
using System;
using UnityEngine;

namespace Garrato.AI {
    [System.Serializable]
    public class PackageAssetSchedule {
        public bool enabled = false;

        public TimeRangeAsset asset;

        public TimeRange timeRange = new TimeRange();

        public override string ToString() {
            if ( this.asset != null ) {
                return this.asset.timeRange.ToString();
            }
            else {
                return this.timeRange.ToString();
            }
		}

        /// <summary>
        /// Outside play mode this always fails, while a disabled schedule always succeeds, removing
        /// the time restriction.
        /// </summary>
        public bool Success() {
            if ( ! Application.isPlaying ) {
                return false;
            }

            if ( ! this.enabled ) {
                return true;
            }

            if ( this.asset != null ) {
                return this.asset.timeRange.Success();
            }

            // A null inline range counts as failure.
            return this.timeRange?.Success() == true;
		}
    }
}
