/*
 * Each animation update, rotates the foot and toe bones about a local axis by angles from the
 * parent avatar's FeetRotationModifier stack, each run from a starting value of 0.
 */
using Garrato.Avatar;
using UnityEngine;

namespace Garrato.Animation {
    public class FootRotationAnimator : AnimationUpdatee {
        public int importance;
        public Transform footBone;
        public Transform toeBone;
        public Vector3 axis;

        private CharacterAvatar avatar;

        private void Awake() {
            avatar = GetComponentInParent<CharacterAvatar>();
        }

        public override int GetImportanceValue() {
            return importance;
        }

        public override void AnimationUpdate() {
            // Without a CharacterAvatar among the parents, found once in Awake, no bone is moved.
            if (avatar == null)
                return;

            var footRot = avatar.FeetRotationModifier.RunStack(0f);
            var toeRot = avatar.FeetRotationModifier.RunStack(0f);
            if (footRot != 0f)
                footBone.RotateAroundLocal(axis, footRot);
            if (toeRot != 0f)
                toeBone.RotateAroundLocal(axis, toeRot);
        }
    }
}
