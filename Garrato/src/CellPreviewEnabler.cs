/*
 * Shows or hides an object depending on whether a cell preview is active and whether the object is
 * flagged to appear in previews.
 */
using UnityEngine;

namespace Garrato
{
    public class CellPreviewEnabler : MonoBehaviour, IPreviewBatched
    {
        public bool enableOnCellPreview;

        void IPreviewBatched.PreBatch()
        {
            if (enableOnCellPreview)
            {
                MeshRenderer r = GetComponent<MeshRenderer>();
                if (r != null)
                {
                    r.enabled = true;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetPreviewActive(bool active)
        {
            // The object is active exactly when the preview state matches the flag: a flagged
            // object shows only in previews, an unflagged one only outside them.
            gameObject.SetActive(active == enableOnCellPreview);
        }
    }
}
