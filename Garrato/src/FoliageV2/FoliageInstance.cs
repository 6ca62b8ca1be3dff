/*
 * Serializable placement of one foliage item: its asset ID, position, rotation, a normalized scale
 * and a cached transform matrix built from them. UpdateTransform sets the pose and rebuilds the
 * matrix in one step.
 */
using UnityEngine;

namespace Garrato.FoliageV2
{
    [System.Serializable]
    public class FoliageInstance
    {
        [UnityEngine.SerializeField]
        private int assetID;
        [UnityEngine.SerializeField]
        private Vector3 position;
        [UnityEngine.SerializeField]
        private Quaternion rotation;
        [UnityEngine.SerializeField]
        private float scale;
        /// <summary>
        /// Cached, and changed only when UpdateTransform or UpdateMatrix runs, so after an asset's
        /// scale range changes, UpdateMatrix must be called again.
        /// </summary>
        [UnityEngine.SerializeField]
        private Matrix4x4 matrix;

        public int AssetID { get => assetID; }
        public Vector3 Position { get => position; }
        public Quaternion Rotation { get => rotation; }
        public float Scale { get => scale; }
        public Matrix4x4 Matrix { get => matrix; }

        public FoliageInstance(int assetID)
        {
            this.assetID = assetID;
        }

        public void UpdateTransform(Vector3 position, Quaternion rotation, float scale, IFoliageAsset owningAsset)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            UpdateMatrix(owningAsset);
        }

        public void UpdateMatrix(IFoliageAsset asset)
        {
            this.matrix = Matrix4x4.TRS(position, rotation, GetRealScale(asset));
        }

        public Vector3 GetRealScale(IFoliageAsset asset)
        {
            // scale is a 0 to 1 fraction of the asset's range, which Mathf.Lerp clamps: with min
            // 0.8, max 1.2 and scale 0.5 the result is 1.0 on every axis.
            float s = Mathf.Lerp(asset.MinScale, asset.MaxScale, scale);
            return new Vector3(s, s, s);
        }
    }
}
