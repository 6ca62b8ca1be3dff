/*
 * Around a navigation batch, PreBatch activates enableOnBatch and deactivates disableOnBatch, and
 * PostBatch sets the opposite states. The cell list is ignored, and PostBatch sets fixed states
 * rather than restoring the earlier ones.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garrato
{
    public class EnableOnNavigationBatch : MonoBehaviour, INavigationBatched
    {
        public Transform enableOnBatch;
        public Transform disableOnBatch;

        void INavigationBatched.PreBatch(List<CellData> cells)
        {
            if (enableOnBatch != null)
            {
                enableOnBatch.gameObject.SetActive(true);
            }
            if (disableOnBatch != null)
            {
                disableOnBatch.gameObject.SetActive(false);
            }
        }

        void INavigationBatched.PostBatch(List<CellData> cells)
        {
            if (enableOnBatch != null)
            {
                enableOnBatch.gameObject.SetActive(false);
            }
            if (disableOnBatch != null)
            {
                disableOnBatch.gameObject.SetActive(true);
            }
        }
    }
}
