/*
 * Turns a character's looks into per-bone scales and a position offset. In play mode, Start reads
 * the race's morph ranges, computes one scale per bone from the BoneMorph entries and a summed
 * vector from the OffsetMorph entries, then hooks the offset's y into the avatar's feet-off-ground
 * value. AnimationUpdate writes the stored scales to the bones each time it runs. ApplyMorphs does
 * the same scaling once on any hierarchy, with no component needed.
 */
using Garrato.Animation;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Avatar
{
    [RequireComponent(typeof(AvatarComponent))]
    public class AvatarBoneMorphComponent : AnimationUpdatee
    {
        Dictionary<Transform, Vector3> scalings;
        Vector3 offset;

        CharacterAvatar avatar;
        CharacterLooks looks;

        void Start()
        {
            if (!Application.isPlaying) return;
            avatar = GetComponent<CharacterAvatar>();
            looks = avatar.AvatarOwner.CharacterLooks;

            CalculateMorphs();

            // Stays registered until OnDestroy; ModifyFeetOffGround adds offset.y, so an offset of
            // (0, 0.05, 0) adds 0.05 to the value passed in.
            avatar.FeetOffGroundModifier.RegisterMod(ModifyFeetOffGround, -1);
        }

        void OnDestroy()
        {
            if (avatar != null)
                avatar.FeetOffGroundModifier.UnregisterMod(ModifyFeetOffGround);
        }

        /// <summary>
        /// Recomputes both results from the current looks; new scales reach the bones at the next
        /// AnimationUpdate.
        /// </summary>
        public void CalculateMorphs()
        {
            var boneMorphRanges = avatar.AvatarOwner.CharacterData.Race.boneMorphRanges.Get();
            scalings = GetScalings(looks, boneMorphRanges, avatar.bodySkin.bodyType, avatar.rootbone, avatar);
            offset = GetOffset(looks, boneMorphRanges, avatar.bodySkin.bodyType);
        }

        static Vector3 GetOffset(CharacterLooks looks, BoneMorphRangesAsset boneMorphRanges, BodyType bodyType)
        {
            var boneMorphList = bodyType.BoneMorphList;
            if (boneMorphList?.boneMorphs == null || looks == null) return Vector3.zero;

            var offset = Vector3.zero;

            foreach (BoneMorphList.OffsetMorph morph in boneMorphList.offsetMorphs)
            {
                var morphState = looks.GetBoneMorphState(morph.name);
                var range = boneMorphRanges?.GetBoneMorphRange(morph.name);
                var value = morphState?.value ?? 0;

                // A bounded value is clamped to 0..1 by Mathf.Lerp, then mapped into the race's
                // range, or kept as is when no range exists; unbounded values skip this step. Each
                // morph's interpolated offset is added to the total.
                if (morphState?.unbounded != true)
                    if (range == null)
                        value = Mathf.Lerp(0, 1, value);
                    else
                        value = Mathf.Lerp(range.minValue, range.maxValue, value);

                offset += Vector3.Lerp(morph.minOffset, morph.maxOffset, value);
            }

            return offset;
        }

        static Dictionary<Transform, Vector3> GetScalings(CharacterLooks looks, BoneMorphRangesAsset boneMorphRanges, BodyType bodyType, Transform root, CharacterAvatar avatar = null)
        {
            var boneMorphList = bodyType.BoneMorphList;
            if (boneMorphList?.boneMorphs == null || looks == null) return new Dictionary<Transform, Vector3>();

            Dictionary<Transform, Vector3> scalings = new Dictionary<Transform, Vector3>();

            foreach (BoneMorphList.BoneMorph morph in boneMorphList.boneMorphs)
            {
                // With an avatar, bones come from its FindBone; ApplyMorphs passes none, so
                // AvatarComponent.FindDeepChild searches from root instead. Missing bones are
                // logged and skipped.
                var bone = avatar != null ? avatar.FindBone(morph.bone) : AvatarComponent.FindDeepChild(root, morph.bone, true);

                if (bone == null)
                {
                    Debug.LogError("Cannot find bone to morph named " + morph.bone);
                    continue;
                }

                var morphState = looks.GetBoneMorphState(morph.name);
                var range = boneMorphRanges?.GetBoneMorphRange(morph.name);

                var value = morphState?.value ?? 0;

                // Same mapping as in GetOffset. For example, value 0.5 with range 0 to 0.5 becomes
                // 0.25, and with minScale (1,1,1) and maxScale (1.4,1,1) gives (1.1,1,1).
                if (morphState?.unbounded != true)
                    if (range == null)
                        value = Mathf.Lerp(0, 1, value);
                    else
                        value = Mathf.Lerp(range.minValue, range.maxValue, value);

                Vector3 parentVec = Vector3.Lerp(morph.minScale, morph.maxScale, value);

                // Several morphs on one bone multiply component by component: (1.2,1,1) then
                // (1,1.5,1) leaves (1.2,1.5,1).
                if (scalings.TryGetValue(bone, out var vec))
                {
                    scalings[bone] = new Vector3(parentVec.x * vec.x, parentVec.y * vec.y, parentVec.z * vec.z);
                }
                else
                {
                    scalings[bone] = parentVec;
                }
            }

            return scalings;
        }

        public override int GetImportanceValue() => 0;

        public override void AnimationUpdate()
        {
            // Null until Start has computed scales, which happens only in play mode.
            if (scalings == null) return;

            foreach (KeyValuePair<Transform, Vector3> scaling in scalings)
            {
                scaling.Key.localScale = scaling.Value;
            }
        }

        float ModifyFeetOffGround(float current)
        {
            return current + offset.y;
        }

        public static void ApplyMorphs(CharacterLooks looks, BoneMorphRangesAsset boneMorphRanges, BodyType bodyType, Transform root)
        {
            if (bodyType.BoneMorphList == null || looks == null) return;

            var result = GetScalings(looks, boneMorphRanges, bodyType, root);

            foreach (KeyValuePair<Transform, Vector3> scaling in result)
            {
                scaling.Key.localScale = scaling.Value;
            }
        }
    }
}
