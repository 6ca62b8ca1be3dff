/*
 * Shows distantObjectParent while the camera is within a graphics-settings distance of it and
 * hides it beyond that distance. The check runs only when the WorldStreamer reports a new center
 * cell, not every frame. The distance is refreshed on each settings change and stays 0 until that
 * first happens.
 */
using UnityEngine;
using Garrato;

namespace Garrato
{
    public class DistantTerrainObject : MonoBehaviour
    {
        public GameObject distantObjectParent;
        float closeObjectDistant;

        void OnEnable()
        {
            WorldStreamer.instance.OnCenterCellChange += UpdateVisuals;
            GarratoSettings.AddToSettingsChange(OnSettingsChange, true);
        }

        void OnDisable()
        {
            WorldStreamer.instance.OnCenterCellChange -= UpdateVisuals;
            GarratoSettings.RemoveFromSettingsChange(OnSettingsChange);
        }

        void UpdateVisuals()
        {
            if (distantObjectParent == null)
            {
                return;
            }

            var distToCamera = Vector3.Distance(CameraManager.CurrentCamera.transform.position, distantObjectParent.transform.position);

            // For example, with a setting of 100 a camera 150 away hides the parent and one at
            // exactly 100 shows it.
            if (distToCamera > closeObjectDistant && distantObjectParent.activeSelf)
            {
                distantObjectParent.SetActive(false);
            }
            else if (distToCamera <= closeObjectDistant && !distantObjectParent.activeSelf)
            {
                distantObjectParent.SetActive(true);
            }
        }

        void OnSettingsChange()
        {
            closeObjectDistant = GarratoSettings.currentGraphicsSettings.distantTerrainObjectDistance;
        }
    }
}
