using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Garrato.Avatar
{
    /// <summary>
    /// Local position, rotation and scale of named bones, e.g. a corpse pose or a rig's rest pose.
    /// It can be saved to and read from a string for save games.
    /// </summary>
    [Serializable]
    public class AvatarPose
    {
        public List<BonePose> bonePoses = new List<BonePose>();

        [Serializable]
        public class BonePose
        {
            public string bonename;
            public bool hasPosition, hasRotation, hasScale;
            public Vector3 position;
            public Quaternion rotation = Quaternion.identity;
            public Vector3 scale = Vector3.one;

            public Vector3? GetPosition() => hasPosition ? position : (Vector3?)null;
            public Quaternion? GetRotation() => hasRotation ? rotation : (Quaternion?)null;
            public Vector3? GetScale() => hasScale ? scale : (Vector3?)null;
        }

        /// <summary>
        /// Stores the bone's local transform, replacing an earlier entry of the same name.
        /// </summary>
        public void SaveBone(GameObject bone)
        {
            if (bone == null) return;
            bonePoses.RemoveAll(b => b.bonename == bone.name);
            Transform t = bone.transform;
            bonePoses.Add(new BonePose
            {
                bonename = bone.name,
                hasPosition = true, hasRotation = true, hasScale = true,
                position = t.localPosition,
                rotation = t.localRotation,
                scale = t.localScale
            });
        }

        /// <summary>
        /// Stores every transform under the rig root (the root itself excluded).
        /// </summary>
        public void SaveRig(GameObject rig)
        {
            if (rig == null) return;
            foreach (Transform t in rig.GetComponentsInChildren<Transform>(true))
            {
                if (t != rig.transform) SaveBone(t.gameObject);
            }
        }

        /// <summary>
        /// Writes the stored values onto the transforms of the same names under the rig root.
        /// </summary>
        public void LoadRig(GameObject rig)
        {
            if (rig == null) return;
            foreach (BonePose pose in bonePoses)
            {
                Transform bone = AvatarComponent.FindDeepChild(rig.transform, pose.bonename, true);
                if (bone == null) continue;
                if (pose.hasPosition) bone.localPosition = pose.position;
                if (pose.hasRotation) bone.localRotation = pose.rotation;
                if (pose.hasScale) bone.localScale = pose.scale;
            }
        }

        /// <summary>
        /// One line per bone: name, then position, rotation and scale numbers, tab separated.
        /// </summary>
        public string SaveToString()
        {
            var builder = new StringBuilder();
            foreach (BonePose pose in bonePoses)
            {
                builder.Append(pose.bonename.Replace('\t', ' ').Replace('\n', ' '));
                Append(builder, pose.position.x, pose.position.y, pose.position.z);
                Append(builder, pose.rotation.x, pose.rotation.y, pose.rotation.z, pose.rotation.w);
                Append(builder, pose.scale.x, pose.scale.y, pose.scale.z);
                builder.Append('\n');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Replaces the stored bones with those read from a SaveToString string; malformed lines
        /// are skipped.
        /// </summary>
        public void LoadFromString(string text)
        {
            bonePoses = new List<BonePose>();
            if (string.IsNullOrEmpty(text)) return;
            foreach (string line in text.Split('\n'))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 11) continue;
                float[] v = new float[10];
                bool valid = true;
                for (int i = 0; i < 10 && valid; i++)
                {
                    valid = float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                }
                if (!valid) continue;
                bonePoses.Add(new BonePose
                {
                    bonename = parts[0],
                    hasPosition = true, hasRotation = true, hasScale = true,
                    position = new Vector3(v[0], v[1], v[2]),
                    rotation = new Quaternion(v[3], v[4], v[5], v[6]),
                    scale = new Vector3(v[7], v[8], v[9])
                });
            }
        }

        private static void Append(StringBuilder builder, params float[] values)
        {
            foreach (float value in values)
            {
                builder.Append('\t').Append(value.ToString("R", CultureInfo.InvariantCulture));
            }
        }
    }
}
