/*
 * Picks an animation clip or avatar mask for an avatar from entries keyed by rig base and form.
 * Both lookups return the first entry whose rig base matches the avatar's body type rig base and
 * whose form matches the avatar's form. A null key acts as a wildcard, so specific entries must
 * come before catch-all ones. No match gives null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garrato.Avatar
{
    [System.Serializable]
    public class AnimationClipSelection
    {
        [System.Serializable]
        public class RigbaseClip
        {
            public RigBase rigBase;
            public CharacterAvatarForm form;
            public AnimationClip clip;
            public AvatarMask mask;
        }

        public List<RigbaseClip> clips;

        public AnimationClip GetClip(CharacterAvatar avatar)
        {
            // An unset list also gives null here.
            if (clips == null) return null;

            foreach (RigbaseClip clipSelection in clips)
            {
                if ((clipSelection?.rigBase == null || clipSelection.rigBase == avatar.bodySkin.bodyType.rigBase)
                    && (clipSelection.form == null || clipSelection.form == avatar.Form))
                {
                    return clipSelection.clip;
                }
            }

            return null;
        }

        public AvatarMask GetMask(CharacterAvatar avatar)
        {
            foreach (RigbaseClip clipSelection in clips)
            {
                if ((clipSelection.rigBase == null || clipSelection.rigBase == avatar.bodySkin.bodyType.rigBase)
                    && (clipSelection.form == null || clipSelection.form == avatar.Form))
                {
                    return clipSelection.mask;
                }
            }

            return null;
        }
    }
}
