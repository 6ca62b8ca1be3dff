// Stand-in for Unity's Animator: parameters and current states are stored and read back; nothing is posed.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Animator keeps controller parameters and one current state per layer in an AnimatorCore,
    /// which AnimatorControllerPlayable shares. State and parameter names become CRC-32 hashes, and
    /// each name is recorded so a hash can be turned back into a name. A state's normalized time is
    /// derived from the clock since its last Play. State, clip and transition queries read from
    /// that store, while posing, root motion, IK solving, target matching and state machine
    /// behaviours do nothing.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name, m_Tag;
        internal float m_NormalizedTime, m_Length, m_Speed, m_SpeedMultiplier;
        internal bool m_Loop;

        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        [Obsolete("Use AnimatorStateInfo.fullPathHash instead.")] public int nameHash => m_FullPath;
        public int tagHash => m_Tag;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => m_SpeedMultiplier;
        public bool loop => m_Loop;
        /// <summary>Matches the state's short name or its full path ("Layer.State").</summary>
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;
        public AnimationClip clip => m_Clip;
        public float weight => m_Weight;
    }

    public struct AnimatorTransitionInfo
    {
        /// <summary>
        /// Every field is zero or false, as no transition ever runs here; Unity reports the
        /// transition in progress.
        /// </summary>
        public int fullPathHash => 0;
        public int nameHash => 0;
        public int userNameHash => 0;
        public float duration => 0f;
        public float normalizedTime => 0f;
        public bool anyState => false;
        public bool IsName(string name) => false;
        public bool IsUserName(string name) => false;
    }

    /// <summary>
    /// Parameter values and per-layer current states shared by Animator and AnimatorControllerPlayable.
    /// Play/CrossFade switch at once (no transitions); normalized time follows game time since the
    /// switch (scaled by speed over the clip length, 1 s without a clip of the state's name).
    /// </summary>
    internal class AnimatorCore
    {
        internal class Param { public string name; public AnimatorControllerParameterType type; public float f; public int i; public bool b; public AnimatorControllerParameter declared; }
        internal class State { public string name; public int shortHash, fullHash; public float startNormalized, startTime, extra; }

        internal readonly Dictionary<int, Param> parameters = new Dictionary<int, Param>();
        internal readonly List<State> states = new List<State>();
        internal readonly List<float> weights = new List<float> { 1f };
        internal readonly List<string> layerNames = new List<string> { "Base Layer" };
        internal RuntimeAnimatorController controller;
        internal Func<float> clock = () => Time.time;
        internal Func<float> speed = () => 1f;

        internal void SetController(RuntimeAnimatorController c)
        {
            controller = c;
            parameters.Clear();
            states.Clear();
            if (c != null && c.parameters != null)
                foreach (AnimatorControllerParameter p in c.parameters)
                    parameters[Animator.StringToHash(p.name)] = new Param { name = p.name, type = p.type, f = p.defaultFloat, i = p.defaultInt, b = p.defaultBool, declared = p };
        }

        internal void ResetValues()
        {
            foreach (Param p in parameters.Values)
            {
                if (p.declared != null) { p.f = p.declared.defaultFloat; p.i = p.declared.defaultInt; p.b = p.declared.defaultBool; }
                else { p.f = 0; p.i = 0; p.b = false; }
            }
            states.Clear();
        }

        Param Get(int hash, AnimatorControllerParameterType type, bool create)
        {
            if (parameters.TryGetValue(hash, out Param p)) return p;
            if (!create) return null;
            // Setting an undeclared parameter adds it here; Unity warns that the parameter does
            // not exist and keeps no value.
            p = new Param { name = Animator.NameOf(hash), type = type };
            parameters[hash] = p;
            return p;
        }

        internal void SetFloat(int h, float v) { Get(h, AnimatorControllerParameterType.Float, true).f = v; }
        internal void SetInt(int h, int v) { Get(h, AnimatorControllerParameterType.Int, true).i = v; }
        internal void SetBool(int h, bool v, AnimatorControllerParameterType type = AnimatorControllerParameterType.Bool) { Get(h, type, true).b = v; }
        internal float GetFloat(int h) { Param p = Get(h, 0, false); return p == null ? 0f : p.type == AnimatorControllerParameterType.Int ? p.i : p.f; }
        internal int GetInt(int h) { Param p = Get(h, 0, false); return p == null ? 0 : p.type == AnimatorControllerParameterType.Float ? (int)p.f : p.i; }
        internal bool GetBool(int h) { Param p = Get(h, 0, false); return p != null && p.b; }
        internal bool Has(int h) => parameters.ContainsKey(h);

        internal AnimatorControllerParameter[] Parameters()
        {
            var list = new List<AnimatorControllerParameter>();
            foreach (Param p in parameters.Values)
                list.Add(p.declared ?? new AnimatorControllerParameter { name = p.name ?? "", type = p.type });
            return list.ToArray();
        }

        internal int LayerCount => layerNames.Count;
        internal void EnsureLayer(int layer)
        {
            while (layerNames.Count <= layer) { layerNames.Add("Layer " + layerNames.Count); weights.Add(0f); }
            while (states.Count < layerNames.Count) states.Add(null);
        }

        internal void Play(string stateName, int hash, int layer, float normalizedTime)
        {
            // Layer -1 always means layer 0 here; Unity plays the first state of that name found
            // in any layer.
            if (layer < 0) layer = 0;
            EnsureLayer(layer);
            string shortName = stateName, fullName = null;
            if (stateName != null)
            {
                int dot = stateName.LastIndexOf('.');
                if (dot >= 0) { shortName = stateName.Substring(dot + 1); fullName = stateName; }
                else fullName = layerNames[layer] + "." + stateName;
            }
            else shortName = Animator.NameOf(hash);
            if (fullName == null && shortName != null) fullName = layerNames[layer] + "." + shortName;
            State prev = states[layer];
            int shortHash = shortName != null ? Animator.StringToHash(shortName) : hash;
            float start = float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime)
                ? (prev != null && prev.shortHash == shortHash ? NormalizedTime(prev) : 0f)
                : normalizedTime;
            states[layer] = new State
            {
                name = shortName,
                shortHash = shortHash,
                fullHash = fullName != null ? Animator.StringToHash(fullName) : hash,
                startNormalized = start,
                startTime = clock()
            };
        }

        internal AnimationClip ClipOf(State s)
        {
            if (s == null || s.name == null || controller == null) return null;
            foreach (AnimationClip c in controller.animationClips) if (c != null && c.name == s.name) return c;
            return null;
        }

        float Length(State s) { AnimationClip c = ClipOf(s); return c != null && c.length > 0 ? c.length : 1f; }

        internal float NormalizedTime(State s) => s.startNormalized + ((clock() - s.startTime) * speed() + s.extra) / Length(s);

        internal void Advance(float dt) { foreach (State s in states) if (s != null) s.extra += dt; }

        internal AnimatorStateInfo Info(int layer)
        {
            State s = layer >= 0 && layer < states.Count ? states[layer] : null;
            if (s == null) return new AnimatorStateInfo { m_Length = 1f, m_Speed = 1f, m_SpeedMultiplier = 1f, m_FullPath = Animator.StringToHash((layer >= 0 && layer < layerNames.Count ? layerNames[layer] : "Base Layer") + ".") };
            AnimationClip c = ClipOf(s);
            return new AnimatorStateInfo
            {
                m_FullPath = s.fullHash, m_Name = s.shortHash, m_NormalizedTime = NormalizedTime(s),
                m_Length = Length(s), m_Speed = 1f, m_SpeedMultiplier = 1f, m_Loop = c != null && c.isLooping
            };
        }

        internal AnimatorClipInfo[] ClipInfo(int layer)
        {
            State s = layer >= 0 && layer < states.Count ? states[layer] : null;
            AnimationClip c = ClipOf(s);
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = c, m_Weight = 1f } };
        }

        internal bool HasState(int layer, int hash)
        {
            if (controller != null)
                foreach (AnimationClip c in controller.animationClips)
                    if (c != null && (Animator.StringToHash(c.name) == hash || Animator.StringToHash(LayerName(layer) + "." + c.name) == hash)) return true;
            foreach (State s in states) if (s != null && (s.shortHash == hash || s.fullHash == hash)) return true;
            return false;
        }

        internal string LayerName(int layer) => layer >= 0 && layer < layerNames.Count ? layerNames[layer] : null;
    }

    public class Animator : Behaviour
    {
        internal readonly AnimatorCore core = new AnimatorCore();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly uint[] crcTable = MakeCrcTable();

        public Animator()
        {
            core.clock = () => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
            core.speed = () => speed;
        }

        /// <summary>Unity's name hash: the CRC-32 of the UTF-8 name.</summary>
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int h = (int)(crc ^ 0xFFFFFFFFu);
            lock (names) names[h] = name;
            return h;
        }

        internal static string NameOf(int hash) { lock (names) return names.TryGetValue(hash, out string n) ? n : null; }

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        RuntimeAnimatorController _controller;
        public RuntimeAnimatorController runtimeAnimatorController { get => _controller; set { _controller = value; core.SetController(value); } }
        public Avatar avatar { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
        public bool hasRootMotion => false;
        public bool isInitialized => _controller != null;
        public bool isOptimizable => true;
        public bool hasBoundPlayables => _controller != null;
        public bool hasTransformHierarchy => true;
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool animatePhysics { get => updateMode == AnimatorUpdateMode.AnimatePhysics; set => updateMode = value ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.Normal; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public bool stabilizeFeet { get; set; }
        public bool layersAffectMassCenter { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get => keepAnimatorStateOnDisable; set => keepAnimatorStateOnDisable = value; }
        public bool writeDefaultValuesOnDisable { get; set; }
        public float feetPivotActive { get; set; }
        /// <summary>
        /// Fixed at 1 here; for a humanoid Unity returns the avatar's scale.
        /// </summary>
        public float humanScale => 1f;
        public float leftFeetBottomHeight => 0f;
        public float rightFeetBottomHeight => 0f;
        public float playbackTime { get; set; }
        public float recorderStartTime { get; set; }
        public float recorderStopTime { get; set; }
        public AnimatorRecorderMode recorderMode => AnimatorRecorderMode.Offline;
        /// <summary>
        /// Root motion is always zero or identity since nothing is posed; Unity gives the motion of
        /// the last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Setting is ignored here; in Unity it moves the body during the IK pass.
        /// </summary>
        public Vector3 bodyPosition { get => transform.position; set { } }
        public Quaternion bodyRotation { get => transform.rotation; set { } }
        public Vector3 pivotPosition => transform.position;
        public float pivotWeight => 0.5f;
        public Vector3 targetPosition => transform.position;
        public Quaternion targetRotation => transform.rotation;
        public float gravityWeight => 0f;

        // ---- parameters ----
        public AnimatorControllerParameter[] parameters => core.Parameters();
        public int parameterCount => core.parameters.Count;
        public AnimatorControllerParameter GetParameter(int index)
        {
            AnimatorControllerParameter[] p = parameters;
            if (index < 0 || index >= p.Length) throw new IndexOutOfRangeException("Index must be between 0 and " + p.Length);
            return p[index];
        }

        public void SetFloat(string name, float value) => core.SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => core.SetFloat(id, value);
        /// <summary>Damped form: applied at once (no damping over time here).</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => core.GetFloat(StringToHash(name));
        public float GetFloat(int id) => core.GetFloat(id);
        public void SetInteger(string name, int value) => core.SetInt(StringToHash(name), value);
        public void SetInteger(int id, int value) => core.SetInt(id, value);
        public int GetInteger(string name) => core.GetInt(StringToHash(name));
        public int GetInteger(int id) => core.GetInt(id);
        public void SetBool(string name, bool value) => core.SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => core.SetBool(id, value);
        public bool GetBool(string name) => core.GetBool(StringToHash(name));
        public bool GetBool(int id) => core.GetBool(id);
        /// <summary>Triggers stay set until ResetTrigger (no state machine consumes them).</summary>
        public void SetTrigger(string name) => core.SetBool(StringToHash(name), true, AnimatorControllerParameterType.Trigger);
        public void SetTrigger(int id) => core.SetBool(id, true, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(string name) => core.SetBool(StringToHash(name), false, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(int id) => core.SetBool(id, false, AnimatorControllerParameterType.Trigger);
        public bool IsParameterControlledByCurve(string name) => false;
        public bool IsParameterControlledByCurve(int id) => false;

        // ---- layers and states ----
        public int layerCount => core.LayerCount;
        public string GetLayerName(int layerIndex) => core.LayerName(layerIndex);
        public int GetLayerIndex(string layerName) => core.layerNames.IndexOf(layerName);
        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < core.weights.Count ? core.weights[layerIndex] : 0f;
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex < 0) return; core.EnsureLayer(layerIndex); core.weights[layerIndex] = weight; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => core.Play(stateName, StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => core.Play(null, stateNameHash, layer, normalizedTime);
        /// <summary>
        /// Any given fixedTime starts the state at normalized 0, not at that many seconds in as in
        /// Unity. Only the default keeps the current time when the same state is played again.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateName, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : 0f);
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity, float normalizedTransitionTime = 0f) => Play(stateHashName, layer, normalizedTimeOffset);
        /// <summary>
        /// The offset and the transition are ignored: the state always restarts at 0 at once.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) => Play(stateName, layer, 0f);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f, float normalizedTransitionTime = 0f) => Play(stateHashName, layer, 0f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => core.Info(layerIndex);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => core.ClipInfo(layerIndex);
        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) { clips.Clear(); clips.AddRange(core.ClipInfo(layerIndex)); }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => core.ClipInfo(layerIndex).Length;
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
        public int GetNextAnimatorClipInfoCount(int layerIndex) => 0;
        public bool HasState(int layerIndex, int stateID) => core.HasState(layerIndex, stateID);

        /// <summary>Advances the states' normalized time by deltaTime (scaled by speed).</summary>
        public void Update(float deltaTime) => core.Advance(deltaTime * speed);
        /// <summary>Returns parameters to their defaults and clears the current states.</summary>
        public void Rebind() => core.ResetValues();
        /// <summary>
        /// Empty here; Unity writes the default values of animated properties back to the objects.
        /// </summary>
        public void WriteDefaultValues() { }
        public void ApplyBuiltinRootMotion() { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }

        /// <summary>No humanoid mapping is known: null unless a bone was registered with SetBoneTransform.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => bones.TryGetValue(humanBoneId, out Transform t) ? t : null;
        readonly Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();
        /// <summary>Stand-in only: maps a humanoid bone to a transform for GetBoneTransform.</summary>
        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone) { if (bone == null) bones.Remove(humanBoneId); else bones[humanBoneId] = bone; }

        // IK and look-at values are stored only.
        readonly Dictionary<int, Vector3> ikPos = new Dictionary<int, Vector3>();
        readonly Dictionary<int, Quaternion> ikRot = new Dictionary<int, Quaternion>();
        readonly Dictionary<int, float> ikWeights = new Dictionary<int, float>();
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPos[(int)goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos.TryGetValue((int)goal, out Vector3 v) ? v : transform.position;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRot[(int)goal] = goalRotation; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRot.TryGetValue((int)goal, out Quaternion q) ? q : transform.rotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikWeights[(int)goal] = value; }
        public float GetIKPositionWeight(AvatarIKGoal goal) => ikWeights.TryGetValue((int)goal, out float w) ? w : 0f;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikWeights[10 + (int)goal] = value; }
        public float GetIKRotationWeight(AvatarIKGoal goal) => ikWeights.TryGetValue(10 + (int)goal, out float w) ? w : 0f;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { ikPos[20 + (int)hint] = hintPosition; }
        public Vector3 GetIKHintPosition(AvatarIKHint hint) => ikPos.TryGetValue(20 + (int)hint, out Vector3 v) ? v : transform.position;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { ikWeights[20 + (int)hint] = value; }
        public float GetIKHintPositionWeight(AvatarIKHint hint) => ikWeights.TryGetValue(20 + (int)hint, out float w) ? w : 0f;
        public void SetLookAtPosition(Vector3 lookAtPosition) { ikPos[100] = lookAtPosition; }
        /// <summary>
        /// Only the overall weight is kept; the body, head, eyes and clamp weights are dropped.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { ikWeights[100] = weight; }
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation) { Transform t = GetBoneTransform(humanBoneId); if (t != null) t.localRotation = rotation; }
        /// <summary>
        /// Does nothing, and isMatchingTarget stays false; Unity moves the body part toward the
        /// target between the two normalized times.
        /// </summary>
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f) { }
        public void InterruptMatchTarget(bool completeMatch = true) { }
        public bool isMatchingTarget => false;

        /// <summary>
        /// Null and an empty array here; Unity returns the controller's behaviours of type T.
        /// </summary>
        public T GetBehaviour<T>() where T : StateMachineBehaviour => null;
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];
    }

    public struct MatchTargetWeightMask
    {
        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
    }

    /// <summary>Never entered: no state machine runs in the stand-ins.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}
