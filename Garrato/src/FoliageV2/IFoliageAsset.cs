using UnityEngine;

namespace Garrato.FoliageV2
{
    /// <summary>
    ///     Interface describing all the required data for an asset to be rendered in the scene
    /// </summary>
    public interface IFoliageAsset
    {
        /// <summary>
        /// Scale is drawn from MinScale to MaxScale; each RandomRotation flag allows random
        /// rotation about that axis.
        /// </summary>
        GameObject PrefabObject { get; }

        bool RandomRotationY { get; }
        bool RandomRotationX { get; }
        bool RandomRotationZ { get; }

        float MinScale { get; }
        float MaxScale { get; }
    }
}
