/*
 * Grass instance type that adds nothing to the base placement data.
 */
using UnityEngine;
namespace Garrato.FoliageV2
{
    [System.Serializable]
    public class GrassFoliageInstance : FoliageInstance
    {
        public GrassFoliageInstance(int assetID) : base(assetID)
        {
        }
    }
}
