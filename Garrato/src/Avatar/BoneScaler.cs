using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Holds extra scales for rig bones and writes them after animation each frame, so animated
    /// bones keep them.
    /// </summary>
    public class BoneScaler : MonoBehaviour
    {
        [Serializable]
        public class BoneScale
        {
            public Transform bone;
            public Vector3 scale = Vector3.one;
        }

        public List<BoneScale> bones = new List<BoneScale>();

        private void LateUpdate()
        {
            foreach (BoneScale boneScale in bones)
            {
                if (boneScale.bone != null) boneScale.bone.localScale = boneScale.scale;
            }
        }
    }
}
