// Stand-in for Unity's animation assets: AnimationClip, AnimationEvent, controllers, override controllers, Avatar, AvatarMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorRecorderMode { Offline = 0, Playback = 1, Record = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }
    public enum AvatarTarget { Root = 0, Body = 1, LeftFoot = 2, RightFoot = 3, LeftHand = 4, RightHand = 5 }
    public enum AvatarMaskBodyPart { Root = 0, Body = 1, Head = 2, LeftLeg = 3, RightLeg = 4, LeftArm = 5, RightArm = 6, LeftFingers = 7, RightFingers = 8, LeftFootIK = 9, RightFootIK = 10, LeftHandIK = 11, RightHandIK = 12, LastBodyPart = 13 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21, RightEye = 22, Jaw = 23,
        LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftThumbDistal = 26, LeftIndexProximal = 27, LeftIndexIntermediate = 28, LeftIndexDistal = 29,
        LeftMiddleProximal = 30, LeftMiddleIntermediate = 31, LeftMiddleDistal = 32, LeftRingProximal = 33, LeftRingIntermediate = 34, LeftRingDistal = 35,
        LeftLittleProximal = 36, LeftLittleIntermediate = 37, LeftLittleDistal = 38, RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41,
        RightIndexProximal = 42, RightIndexIntermediate = 43, RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleIntermediate = 46, RightMiddleDistal = 47,
        RightRingProximal = 48, RightRingIntermediate = 49, RightRingDistal = 50, RightLittleProximal = 51, RightLittleIntermediate = 52, RightLittleDistal = 53,
        UpperChest = 54, LastBone = 55
    }

    public class Motion : Object
    {
        public virtual float averageDuration => 0f;
        public virtual bool isLooping => false;
        public bool legacy { get; set; }
    }

    /// <summary>No curves are played; length (settable here) and events are what callers read.</summary>
    public class AnimationClip : Motion
    {
        readonly List<AnimationEvent> _events = new List<AnimationEvent>();

        public AnimationClip() { }
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public override bool isLooping => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || loop;
        /// <summary>The clip's loop-time setting (an import setting in Unity).</summary>
        public bool loop { get; set; }
        public override float averageDuration => length;
        public bool empty => length <= 0f;
        public bool humanMotion { get; set; }
        public bool hasRootCurves { get; set; }
        public bool hasGenericRootTransform { get; set; }
        public bool hasMotionCurves { get; set; }
        public bool hasMotionFloatCurves { get; set; }
        /// <summary>
        /// These speeds are fixed values here; in Unity, they are computed from the clip's root
        /// motion curves.
        /// </summary>
        public float apparentSpeed => 1f;
        public float averageSpeed => 0f;
        public float averageAngularSpeed => 0f;
        public Bounds localBounds { get; set; }

        /// <summary>Copies of the events, sorted by time.</summary>
        public AnimationEvent[] events
        {
            get => _events.ToArray();
            set { _events.Clear(); if (value != null) _events.AddRange(value); _events.Sort((a, b) => a.time.CompareTo(b.time)); }
        }
        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null) throw new ArgumentNullException(nameof(evt));
            _events.Add(evt);
            _events.Sort((a, b) => a.time.CompareTo(b.time));
        }
        /// <summary>
        /// Sampling does nothing here, so the GameObject's pose is left unchanged; in Unity,
        /// SampleAnimation poses it at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
        /// <summary>
        /// Both calls are no-ops here because the stub holds no curves; in Unity, they change the
        /// clip's rotation and other curves.
        /// </summary>
        public void EnsureQuaternionContinuity() { }
        public void ClearCurves() { }
    }

    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;
        public bool isFiredByLegacy => animationState != null;
        public bool isFiredByAnimator => !isFiredByLegacy;
        public AnimationState animationState { get; internal set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
        public AnimationEvent() { }
    }

    /// <summary>Holds the clips the controller uses (settable here, as the editor would fill them).</summary>
    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] _clips = new AnimationClip[0];
        public virtual AnimationClip[] animationClips { get => (AnimationClip[])_clips.Clone(); set => _clips = value ?? new AnimationClip[0]; }
        /// <summary>Parameters the controller declares (the Animator starts with these); settable here.</summary>
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();
        RuntimeAnimatorController _controller;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { _controller = value; overrides.Clear(); if (value != null) parameters = value.parameters; }
        }

        AnimationClip[] Originals => _controller != null ? _controller.animationClips : new AnimationClip[0];

        public AnimationClip this[string name]
        {
            get { foreach (AnimationClip c in Originals) if (c != null && c.name == name) return this[c]; return null; }
            set { foreach (AnimationClip c in Originals) if (c != null && c.name == name) this[c] = value; }
        }
        public AnimationClip this[AnimationClip clip]
        {
            get => clip != null && overrides.TryGetValue(clip, out AnimationClip o) ? o : null;
            set { if (clip == null) return; if (value == null) overrides.Remove(clip); else overrides[clip] = value; }
        }
        public int overridesCount => Originals.Length;

        /// <summary>Clips in use: each original replaced by its override when one is set.</summary>
        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] o = Originals;
                for (int i = 0; i < o.Length; i++) { AnimationClip r = this[o[i]]; if (r != null) o[i] = r; }
                return o;
            }
            // Assignments to an override controller's clip list are silently dropped here; the
            // clips in use come only from the wrapped controller and the overrides.
            set { }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            list.Clear();
            foreach (AnimationClip c in Originals) list.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this[c]));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));
            foreach (var kv in list) this[kv.Key] = kv.Value;
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class Avatar : Object
    {
        /// <summary>
        /// Both flags are plain settable values here, and isValid starts true; in Unity, they are
        /// read-only and come from the imported avatar.
        /// </summary>
        public bool isValid { get; set; } = true;
        public bool isHuman { get; set; }
    }

    public sealed class AvatarMask : Object
    {
        readonly bool[] parts = new bool[(int)AvatarMaskBodyPart.LastBodyPart];
        readonly List<string> paths = new List<string>();
        readonly List<bool> actives = new List<bool>();

        public AvatarMask() { for (int i = 0; i < parts.Length; i++) parts[i] = true; }
        public bool GetHumanoidBodyPartActive(AvatarMaskBodyPart index) => parts[(int)index];
        public void SetHumanoidBodyPartActive(AvatarMaskBodyPart index, bool value) { parts[(int)index] = value; }
        public int transformCount
        {
            get => paths.Count;
            set { while (paths.Count < value) { paths.Add(""); actives.Add(true); } if (paths.Count > value) { paths.RemoveRange(value, paths.Count - value); actives.RemoveRange(value, actives.Count - value); } }
        }
        public string GetTransformPath(int index) => paths[index];
        public void SetTransformPath(int index, string path) { paths[index] = path; }
        public bool GetTransformActive(int index) => actives[index];
        public void SetTransformActive(int index, bool value) { actives[index] = value; }
        public void AddTransformPath(Transform transform, bool recursive = true)
        {
            if (transform == null) return;
            AddPath(transform, "", recursive);
        }
        void AddPath(Transform t, string path, bool recursive)
        {
            paths.Add(path); actives.Add(true);
            if (!recursive) return;
            for (int i = 0; i < t.childCount; i++)
            {
                Transform c = t.GetChild(i);
                AddPath(c, path.Length == 0 ? c.name : path + "/" + c.name, true);
            }
        }
        /// <summary>Removes the paths naming this transform (and, recursively, those below it).</summary>
        public void RemoveTransformPath(Transform transform, bool recursive = true)
        {
            if (transform == null) return;
            string n = transform.name;
            for (int i = paths.Count - 1; i >= 0; i--)
            {
                string p = paths[i];
                bool match = p == n || p.EndsWith("/" + n);
                if (!match && recursive) match = p.StartsWith(n + "/") || p.Contains("/" + n + "/");
                if (match) { paths.RemoveAt(i); actives.RemoveAt(i); }
            }
        }
    }
}
