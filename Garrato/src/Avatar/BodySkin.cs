using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// The bare body of a body type: one mesh per body slot and the avatar materials they use.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Avatar/BodySkin")]
    public class BodySkin : ScriptableObject
    {
        public BodyType bodyType;

        /// <summary>
        /// When set, fbxPrefab is used as the rig instead of the body type's shared rig.
        /// </summary>
        public bool overrideFbxPrefab;
        public GameObject fbxPrefab;

        /// <summary>
        /// Static mesh shown in edit mode in place of the generated avatar.
        /// </summary>
        public Mesh proxyMesh;

        /// <summary>
        /// Skips the avatar materials and atlas: every body mesh uses materialOverride.
        /// </summary>
        public bool disableAvatarMaterial;
        public Material materialOverride;

        [SerializeField]
        protected AvatarMaterialList materialList = new AvatarMaterialList();

        public List<BodySlotMesh> bodySlotMeshes = new List<BodySlotMesh>();

        public AvatarMaterialList MaterialList => materialList;

        /// <summary>
        /// The mesh for a body slot id, or null if the skin has none for it.
        /// </summary>
        public BodySlotMesh GetBodySlotMesh(string slotId)
        {
            foreach (BodySlotMesh slotMesh in bodySlotMeshes)
            {
                if (slotMesh != null && slotMesh.slotId == slotId)
                {
                    return slotMesh;
                }
            }
            return null;
        }
    }
}
