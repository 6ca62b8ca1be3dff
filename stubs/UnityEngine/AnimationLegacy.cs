// Stand-in for Unity's legacy Animation component, the playables the game reaches, and Animation Rigging's RigBuilder.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Legacy Animation keeps its clips as named AnimationState slots in one list, and works out
    /// each state's time from Time.time since Play instead of stepping it each frame. isPlaying and
    /// IsPlaying therefore only test whether a non-looping state's length has run out. Playable
    /// graphs and RigBuilder only hold flags. AnimatorControllerPlayable forwards to the same
    /// parameter and state store the Animator uses.
    /// </summary>
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    /// <summary>A named clip slot of a legacy Animation; its time runs from Play with game time.</summary>
    public class AnimationState
    {
        internal Animation owner;
        internal bool playing;
        internal float startTime, startOffset;
        float _speed = 1f;

        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public float length { get; internal set; }
        public int layer { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public bool enabled { get => playing; set { if (value && !playing) { playing = true; startTime = Time.time; } else if (!value) playing = false; } }
        public float speed { get => _speed; set { startOffset = time; startTime = Time.time; _speed = value; } }
        public float time
        {
            get => playing ? startOffset + (Time.time - startTime) * _speed : startOffset;
            set { startOffset = value; startTime = Time.time; }
        }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public float normalizedSpeed { get => length > 0 ? _speed / length : 0f; set => speed = value * length; }
        internal bool Loops
        {
            get
            {
                WrapMode w = wrapMode == WrapMode.Default && owner != null ? owner.wrapMode : wrapMode;
                return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
            }
        }
        internal bool Running => playing && (Loops || (_speed >= 0 ? time < length : time > 0));
        /// <summary>
        /// Mixing transforms are ignored here; in Unity they limit the state to that transform and,
        /// if recursive, its children.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive = true) { }
        public void RemoveMixingTransform(Transform mix) { }
    }

    /// <summary>Legacy Animation: clips are registered by name; Play marks a state playing until its length passes.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }
        public bool isPlaying { get { foreach (AnimationState s in states) if (s.Running) return true; return false; } }

        public AnimationState this[string name] => Find(name);

        AnimationState Find(string name) { foreach (AnimationState s in states) if (s.name == name) return s; return null; }

        public void AddClip(AnimationClip clip, string newName) => AddClip(clip, newName, int.MinValue, int.MaxValue);
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame = false)
        {
            if (clip == null) { Debug.LogError("AddClip: clip is null"); return; }
            float length = clip.length;
            if (firstFrame != int.MinValue || lastFrame != int.MaxValue)
            {
                float fr = clip.frameRate > 0 ? clip.frameRate : 60f;
                length = Math.Max(0f, Math.Min(clip.length, lastFrame / fr) - Math.Max(0f, firstFrame / fr));
            }
            AnimationState s = Find(newName);
            if (s == null) { s = new AnimationState { owner = this, name = newName }; states.Add(s); }
            s.clip = clip; s.length = length; s.wrapMode = clip.wrapMode;
            if (this.clip == null) this.clip = clip;
        }
        public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); if (this.clip == clip) this.clip = null; }
        public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
        public AnimationClip GetClip(string name) => Find(name)?.clip;
        public int GetClipCount() => states.Count;

        public bool Play() => clip != null && Play(NameOfDefault());
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = Find(animation);
            if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState o in states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.playing = false;
            s.startOffset = 0f; s.startTime = Time.time; s.playing = true;
            return true;
        }
        string NameOfDefault()
        {
            foreach (AnimationState s in states) if (s.clip == clip) return s.name;
            AddClip(clip, clip.name);
            return clip.name;
        }
        /// <summary>
        /// Switches at once with no fade; Unity fades the clip in over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        /// <summary>
        /// Sets the weight at once; Unity moves the weight toward targetWeight over fadeLength
        /// seconds.
        /// </summary>
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = Find(animation); if (s != null) { s.weight = targetWeight; s.enabled = true; } }
        /// <summary>
        /// Plays at once, ignoring queue, and returns the existing state; Unity holds the clip back
        /// as QueueMode says.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); return Find(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) => PlayQueued(animation, queue, mode);
        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.Running; }
        public void Stop() { foreach (AnimationState s in states) { s.playing = false; s.startOffset = 0f; } }
        public void Stop(string name) { AnimationState s = Find(name); if (s != null) { s.playing = false; s.startOffset = 0f; } }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) s.time = 0f; }
        /// <summary>Nothing is posed.</summary>
        public void Sample() { }
        public void SyncLayer(int layer) { }
        public IEnumerator GetEnumerator() => states.GetEnumerator();
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }
    public enum PlayState { Paused = 0, Playing = 1 }

    public interface IPlayable { PlayableHandle GetHandle(); }

    public struct PlayableHandle
    {
        internal object target;
        public static PlayableHandle Null => default;
        public bool IsValid() => target != null;
    }

    public struct Playable : IPlayable
    {
        internal PlayableHandle handle;
        public static Playable Null => default;
        public PlayableHandle GetHandle() => handle;
        public bool IsValid() => handle.IsValid();
    }

    /// <summary>A named container; graphs evaluate nothing.</summary>
    public struct PlayableGraph
    {
        internal class Data { public string name; public bool playing; public DirectorUpdateMode mode = DirectorUpdateMode.GameTime; public bool destroyed; }
        internal Data data;

        public static PlayableGraph Create() => Create(null);
        public static PlayableGraph Create(string name) => new PlayableGraph { data = new Data { name = name } };
        public bool IsValid() => data != null && !data.destroyed;
        public void Destroy() { if (data != null) data.destroyed = true; }
        public void Play() { if (data != null) data.playing = true; }
        public void Stop() { if (data != null) data.playing = false; }
        public bool IsPlaying() => data != null && data.playing;
        public bool IsDone() => false;
        /// <summary>
        /// Evaluates nothing, and IsDone is always false; in Unity Evaluate steps the graph's
        /// playables by deltaTime.
        /// </summary>
        public void Evaluate(float deltaTime = 0f) { }
        public string GetEditorName() => data?.name;
        public DirectorUpdateMode GetTimeUpdateMode() => data != null ? data.mode : DirectorUpdateMode.GameTime;
        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (data != null) data.mode = value; }
        /// <summary>
        /// Always 0 here, since no playables or outputs are kept; Unity counts those in the graph.
        /// </summary>
        public int GetPlayableCount() => 0;
        public int GetOutputCount() => 0;
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    /// <summary>The Animator's parameter and state store as a playable (for animation libraries).</summary>
    public struct AnimatorControllerPlayable : IPlayable
    {
        internal AnimatorCore core;
        internal PlayableHandle handle;

        public static AnimatorControllerPlayable Null => default;
        public static AnimatorControllerPlayable Create(PlayableGraph graph, RuntimeAnimatorController controller)
        {
            var c = new AnimatorCore();
            c.SetController(controller);
            return new AnimatorControllerPlayable { core = c, handle = new PlayableHandle { target = c } };
        }
        public PlayableHandle GetHandle() => handle;
        public bool IsValid() => core != null;
        public static implicit operator Playable(AnimatorControllerPlayable p) => new Playable { handle = p.handle };

        public void SetFloat(string name, float value) => core.SetFloat(Animator.StringToHash(name), value);
        public void SetFloat(int id, float value) => core.SetFloat(id, value);
        public float GetFloat(string name) => core.GetFloat(Animator.StringToHash(name));
        public float GetFloat(int id) => core.GetFloat(id);
        public void SetInteger(string name, int value) => core.SetInt(Animator.StringToHash(name), value);
        public void SetInteger(int id, int value) => core.SetInt(id, value);
        public int GetInteger(string name) => core.GetInt(Animator.StringToHash(name));
        public int GetInteger(int id) => core.GetInt(id);
        public void SetBool(string name, bool value) => core.SetBool(Animator.StringToHash(name), value);
        public void SetBool(int id, bool value) => core.SetBool(id, value);
        public bool GetBool(string name) => core.GetBool(Animator.StringToHash(name));
        public bool GetBool(int id) => core.GetBool(id);
        public void SetTrigger(string name) => core.SetBool(Animator.StringToHash(name), true, AnimatorControllerParameterType.Trigger);
        public void SetTrigger(int id) => core.SetBool(id, true, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(string name) => core.SetBool(Animator.StringToHash(name), false, AnimatorControllerParameterType.Trigger);
        public void ResetTrigger(int id) => core.SetBool(id, false, AnimatorControllerParameterType.Trigger);
        public int GetParameterCount() => core.parameters.Count;
        public AnimatorControllerParameter GetParameter(int index) => core.Parameters()[index];
        public int GetLayerCount() => core.LayerCount;
        public string GetLayerName(int layerIndex) => core.LayerName(layerIndex);
        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < core.weights.Count ? core.weights[layerIndex] : 0f;
        public void SetLayerWeight(int layerIndex, float weight) { core.EnsureLayer(layerIndex); core.weights[layerIndex] = weight; }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => core.Play(stateName, Animator.StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => core.Play(null, stateNameHash, layer, normalizedTime);
        /// <summary>
        /// transitionDuration is ignored and the state switches at once, so IsInTransition stays
        /// false; Unity blends over that duration.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateName, layer, normalizedTime);
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateNameHash, layer, normalizedTime);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => core.Info(layerIndex);
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => core.ClipInfo(layerIndex);
        public bool IsInTransition(int layerIndex) => false;
        public bool HasState(int layerIndex, int stateID) => core.HasState(layerIndex, stateID);
    }
}

namespace UnityEngine.Animations.Rigging
{
    /// <summary>Builds nothing: rig constraints are not evaluated.</summary>
    public class RigBuilder : Behaviour
    {
        public bool Build() { built = true; return true; }
        public bool Build(UnityEngine.Playables.PlayableGraph graph) => Build();
        public void Clear() { built = false; }
        public void Evaluate(float deltaTime) { }
        public bool built { get; private set; }
    }
}
