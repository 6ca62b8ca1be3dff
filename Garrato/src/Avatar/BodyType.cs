using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// A kind of body (e.g. male, female, beast) sharing one rig and one set of morphs. Clothing
    /// asset types and morph ranges are made per body type.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Avatar/BodyType")]
    public class BodyType : ScriptableObject
    {
        public RigBase rigBase;

        [SerializeField]
        protected FacialMorphListAsset facialMorphListAsset;
        [SerializeField]
        protected FacialMorphList facialMorphList;

        [SerializeField]
        protected BoneMorphList boneMorphList;

        /// <summary>
        /// An assigned list asset wins over the inline list, as in <see cref="RigBase"/>.
        /// </summary>
        public FacialMorphList FacialMorphList => facialMorphListAsset ? facialMorphListAsset.facialMorphList : facialMorphList;

        public BoneMorphList BoneMorphList => boneMorphList;
    }
}
