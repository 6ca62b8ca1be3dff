/*
 * Holds one AI package asset reference, a disabled flag and that package's instance data, with the
 * data field serialised by Odin. The InstanceData property keeps the stored data's runtime type
 * equal to the asset's PackageInstanceDataType.
 */
using System;
using UnityEngine;
using Sirenix.Serialization;

namespace Garrato.AI {
    [System.Serializable]
    public class PackageAssetContainer {
        [SerializeField]
		private AIPackageAssetCore packageAsset;

        [SerializeField]
        private bool disabled;

        [OdinSerialize]
        private PackageInstanceData instanceData;



        public bool Disabled {
            get => this.disabled;
            set => this.disabled = value;
        }

        public AIPackageAsset PackageAsset {
            // Null when the assigned core asset is not an AIPackageAsset.
            get => this.packageAsset as AIPackageAsset;
            set => this.packageAsset = value;
        }

        public PackageInstanceData InstanceData {
            get
            {
                // A null or mismatched value, such as after swapping the asset, is replaced by a
                // fresh default instance, discarding the old values.
                if ( this.instanceData == null || this.instanceData.GetType() != this.PackageAsset.PackageInstanceDataType ) {
                    instanceData = (PackageInstanceData)Activator.CreateInstance( this.PackageAsset.PackageInstanceDataType );
                }

                return instanceData;
            }

            set
            {
                // Null or wrong-type values are ignored without error and the old data is kept.
                if ( value != null && value.GetType() == this.PackageAsset.PackageInstanceDataType ) {
                    this.instanceData = value;
                }
            }
        }
    }
}
