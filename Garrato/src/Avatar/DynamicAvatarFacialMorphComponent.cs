/*
 * Turns a character's stored facial-morph settings into blend-shape weights and writes them onto
 * skinned meshes. The component listens for the message announcing that an avatar's blend shapes
 * were generated. When the message concerns its own avatar, it applies the weights to each
 * attached skinned mesh renderer. The static helpers also work on their own: GetFacialBlendShapes
 * builds a name-to-weight map from the body type's morph list, and ApplyToMesh sets each weight
 * whose shape exists on the renderer's mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [RequireComponent(typeof(AvatarComponent))]
    public class DynamicAvatarFacialMorphComponent : MonoBehaviour
    {
        private CharacterAvatar avatar;

        private void Awake()
        {
            avatar = GetComponent<CharacterAvatar>();
            MessagingSystem.AddListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        private void OnDestroy()
        {
            MessagingSystem.RemoveListener<GeneratedAvatarBlendShapesMessage>(new System.Action<AvatarComponent>(OnBlendShapeGenerate));
        }

        private void OnBlendShapeGenerate(AvatarComponent avatar)
        {
            // The message is handled by every listener, so messages about other avatars are
            // ignored here.
            if(this.avatar != avatar) return;
            
            var a = this.avatar;

            foreach (AttachedSkinnedMesh mesh in a.GetAttachedSkinnedMeshRenderers())
            {
                ApplyToMesh(a.AvatarOwner.CharacterLooks,
                    a.AvatarOwner.CharacterData.Race.faceMorphRanges.Get(), this.avatar.bodySkin.bodyType,
                    mesh.renderer);
            }
        }

        public static Dictionary<string, float> GetFacialBlendShapes(CharacterLooks looks, FacialMorphRangesAsset facialMorphRanges, BodyType bodyType)
        {
            if(bodyType.FacialMorphList == null || bodyType.FacialMorphList.facialMorphs == null) return new Dictionary<string, float>();
            
            var dict = new Dictionary<string, float>();
            
            foreach (var morph in bodyType.FacialMorphList.facialMorphs)
            {
                var state = looks.GetFacialMorphState(morph.name);
                var range = facialMorphRanges?.GetFacialMorphRange(morph.name);
                
                // A morph with no stored state gets 0. Unless the state is marked unbounded, the
                // value is mapped into the race's range: for example, 0.5 with min 0.2 and max 0.6
                // gives 0.4.
                var s = state?.value ?? 0;

                if (!(state?.unbounded ?? false) && range != null)
                {
                    s = Mathf.Lerp(range.minValue, range.maxValue, s);
                }
                
                // One value drives two shapes here. A value of 0.5 sets both to 0, 0.75 gives high
                // 0.5 and low 0, and 0.25 gives high 0 and low 0.5.
                if (morph.hasHighLow)
                {
                    float high = Mathf.Clamp(s * 2 - 1, 0, 1);
                    float low = Mathf.Clamp(1 - (s * 2), 0, 1);
                    dict[morph.name + "_high"] = high;
                    dict[morph.name + "_low"] = low;
                } else
                {
                    dict[morph.name] = s;
                }
            }

            return dict;
        }
        
        public static void ApplyToMesh(CharacterLooks looks, FacialMorphRangesAsset facialMorphRanges, BodyType bodyType, SkinnedMeshRenderer renderer)
        {
            if(bodyType.FacialMorphList == null || bodyType.FacialMorphList.facialMorphs == null) return;
            
            var dict = GetFacialBlendShapes(looks, facialMorphRanges, bodyType);
            
            foreach (var pair in dict)
            {
                var idx = renderer.sharedMesh.GetBlendShapeIndex(pair.Key);

                // Names absent from this mesh return -1 and are skipped, so one morph list can
                // serve meshes that carry different shape sets.
                if (idx != -1)
                {
                    renderer.SetBlendShapeWeight(idx, pair.Value);
                }
            }
        }
    }
}
