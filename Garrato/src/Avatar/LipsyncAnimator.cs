using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Moves the mouth while a voice clip plays: the mouth blend shape on the avatar's renderers
    /// opens and closes at syllableRate until the clip's length has passed.
    /// </summary>
    public class LipsyncAnimator : MonoBehaviour
    {
        public string mouthBlendShape = "mouth_open";
        /// <summary>
        /// The mouth's widest opening: 1 is the merged shape's full frame.
        /// </summary>
        public float maxWeight = 1f;
        /// <summary>
        /// Mouth openings per second.
        /// </summary>
        public float syllableRate = 6f;

        private AvatarComponent avatar;
        private float endTime;
        private float startTime;
        private bool speaking;

        private void Awake()
        {
            avatar = GetComponentInParent<AvatarComponent>();
        }

        public void PlayVoice(RaltadexAudioClip clip)
        {
            if (clip == null) return;
            startTime = Time.time;
            endTime = startTime + clip.Length;
            speaking = clip.Length > 0f;
        }

        public void StopVoice()
        {
            if (!speaking) return;
            speaking = false;
            SetWeight(0f);
        }

        private void LateUpdate()
        {
            if (!speaking) return;
            if (Time.time >= endTime)
            {
                StopVoice();
                return;
            }
            float t = (Time.time - startTime) * syllableRate;
            SetWeight(maxWeight * (0.5f - 0.5f * Mathf.Cos(t * Mathf.PI * 2f)));
        }

        private void SetWeight(float weight)
        {
            if (avatar == null) avatar = GetComponentInParent<AvatarComponent>();
            if (avatar == null) return;
            foreach (SkinnedMeshRenderer renderer in avatar.GetSkinnedMeshRenderers())
            {
                if (renderer == null || renderer.sharedMesh == null) continue;
                int index = renderer.sharedMesh.GetBlendShapeIndex(mouthBlendShape);
                if (index >= 0) renderer.SetBlendShapeWeight(index, weight);
            }
        }
    }
}
