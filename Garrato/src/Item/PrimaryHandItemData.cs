using Garrato.Animation;
using System;
using UnityEngine;

namespace Garrato.Item
{
    /// <summary>
    /// Item data for primary hand weapons. This is so sub-hand weapons can come in the future without needing to migrate weapon implementations
    /// </summary>
    [Serializable]
    [CreateAssetMenu(menuName = "Garrato/Item/Primary Hand Item")]
    public class PrimaryHandItemData : HandItemData
    {
        /// <summary>
        /// moveSpeedMult applies while the item is held, and aimMoveSpeedMult applies while aiming
        /// with it.
        /// </summary>
        public Parameter<float> moveSpeedMult = new Parameter<float>();
        public Parameter<float> aimMoveSpeedMult = new Parameter<float>();
        public Parameter<ItemHandStateHandler> handStateHander = new Parameter<ItemHandStateHandler>();

        /// <summary>
        /// If false item will be overridable by a secondary weapon item in the off hand.
        /// Otherwise item will attempt to unequip a secondary off hand item when put onto hand
        /// </summary>
        public Parameter<bool> twoHanded = new Parameter<bool>();

        /// <summary>
        /// Determines if a item defaults to being attached into the right hand
        /// </summary>
        public Parameter<bool> attachToRighthand = new Parameter<bool>();

        /// <summary>
        /// This only has an effect with two handed weapons that have a visual that is
        /// the same for both hands. If no anim switch (but it's not 
        /// a no anim item) will play a visual remove and remove visual on off hand joint
        /// and attach visual on down hand joint.
        /// 
        /// Otherwise will spawn the second visual mesh on a different hand joint
        /// </summary>
        public Parameter<bool> noAnimSwitchForSameHandMesh = new Parameter<bool>();

        /// <summary>
        /// Subclasses override this. Assets created directly from the Primary Hand Item menu
        /// produce a plain PrimaryHandItem.
        /// </summary>
        public override Type GetItemType()
        {
            return typeof(PrimaryHandItem);
        }
    }
}
