// Stand-in for Animancer: AnimancerComponent, layers, clip/controller states, fades and end events. Nothing is posed; time and weights advance each Update.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

namespace Animancer
{
    public enum FadeMode { FixedSpeed, FixedDuration, FromStart, NormalizedSpeed, NormalizedDuration, NormalizedFromStart }

    /// <summary>Events of a state. OnEnd runs once each time the state passes its end (normalized time 1).</summary>
    public class AnimancerEventSequence
    {
        public Action OnEnd;
        public float NormalizedEndTime = float.NaN;

        /// <summary>
        /// Only the callback is dropped and NormalizedEndTime keeps its value, whereas Animancer's
        /// Clear also resets the end event's time to NaN.
        /// </summary>
        public void Clear() { OnEnd = null; }
    }

    /// <summary>Something that is playing with a weight that can fade toward a target.</summary>
    public abstract class AnimancerNode
    {
        public float Weight { get; set; }
        public float TargetWeight { get; private set; }
        public float FadeSpeed { get; private set; }
        public float Speed { get; set; } = 1f;

        public void SetWeight(float value)
        {
            Weight = value;
            TargetWeight = value;
            FadeSpeed = 0f;
        }

        public void StartFade(float targetWeight, float fadeDuration = 0.25f)
        {
            TargetWeight = Mathf.Clamp01(targetWeight);
            if (fadeDuration <= 0f)
            {
                Weight = TargetWeight;
                FadeSpeed = 0f;
            }
            else
            {
                FadeSpeed = Mathf.Abs(Weight - TargetWeight) / fadeDuration;
            }
        }

        internal void UpdateFade(float deltaTime)
        {
            if (FadeSpeed <= 0f) return;
            Weight = Mathf.MoveTowards(Weight, TargetWeight, FadeSpeed * deltaTime);
            if (Weight == TargetWeight) FadeSpeed = 0f;
        }
    }

    public abstract class AnimancerState : AnimancerNode
    {
        private float time;

        public AnimancerLayer Layer { get; internal set; }
        public bool IsPlaying { get; set; }
        public AnimancerEventSequence Events { get; } = new AnimancerEventSequence();
        public virtual float Length => 0f;
        public virtual bool IsLooping => false;
        public virtual UnityEngine.Object MainObject => null;
        public bool HasEndedThisPlay { get; private set; }

        public float Time
        {
            get => time;
            set { time = value; HasEndedThisPlay = NormalizedTime >= EndTime; }
        }

        public float NormalizedTime
        {
            get => Length > 0f ? time / Length : 0f;
            set => Time = value * Length;
        }

        private float EndTime => float.IsNaN(Events.NormalizedEndTime) ? (Speed >= 0f ? 1f : 0f) : Events.NormalizedEndTime;

        public bool IsStopped => !IsPlaying && Weight == 0f;

        public void Play()
        {
            IsPlaying = true;
            Weight = 1f;
        }

        public virtual void Stop()
        {
            IsPlaying = false;
            Weight = 0f;
            Time = 0f;
        }

        /// <summary>Advances time and raises OnEnd the first time the end is passed.</summary>
        internal void Advance(float deltaTime)
        {
            UpdateFade(deltaTime);
            if (!IsPlaying) return;
            time += deltaTime * Speed;
            if (Length <= 0f) return;
            // The end callback fires once per play here, guarded by HasEndedThisPlay. Animancer
            // instead keeps invoking a state's end event every frame after its end time has
            // passed.
            if (!HasEndedThisPlay && (Speed >= 0f ? NormalizedTime >= EndTime : NormalizedTime <= EndTime))
            {
                HasEndedThisPlay = true;
                Events.OnEnd?.Invoke();
            }
        }
    }

    public class ClipState : AnimancerState
    {
        private AnimationClip clip;

        public ClipState(AnimationClip clip) { this.clip = clip; }

        public AnimationClip Clip
        {
            get => clip;
            set { clip = value; Time = 0f; }
        }

        public override float Length => clip != null ? clip.length : 0f;
        public override bool IsLooping => clip != null && clip.isLooping;
        public override UnityEngine.Object MainObject => clip;
    }

    /// <summary>Plays an Animator Controller; its parameters are kept on Playable.</summary>
    public class ControllerState : AnimancerState
    {
        private RuntimeAnimatorController controller;

        public ControllerState(RuntimeAnimatorController controller)
        {
            this.controller = controller;
            Playable = AnimatorControllerPlayable.Create(default, controller);
        }

        public AnimatorControllerPlayable Playable { get; private set; }

        public RuntimeAnimatorController Controller
        {
            get => controller;
            set
            {
                controller = value;
                Playable = AnimatorControllerPlayable.Create(default, value);
            }
        }

        public bool IsValid => controller != null;
        public override UnityEngine.Object MainObject => controller;
    }

    public class AnimancerLayer : AnimancerNode
    {
        private readonly List<AnimancerState> states = new List<AnimancerState>();

        public AnimancerComponent Root { get; }
        public int Index { get; }
        public AvatarMask Mask { get; private set; }
        public bool IsAdditive { get; set; }
        public AnimancerState CurrentState { get; private set; }
        public IReadOnlyList<AnimancerState> States => states;

        internal AnimancerLayer(AnimancerComponent root, int index)
        {
            Root = root;
            Index = index;
            SetWeight(index == 0 ? 1f : 0f);
        }

        public void SetMask(AvatarMask mask) { Mask = mask; }

        private void Adopt(AnimancerState state)
        {
            if (state.Layer != null && state.Layer != this) state.Layer.states.Remove(state);
            state.Layer = this;
            if (!states.Contains(state)) states.Add(state);
        }

        /// <summary>Plays the state at full weight and stops every other state on the layer.</summary>
        public AnimancerState Play(AnimancerState state)
        {
            Adopt(state);
            foreach (AnimancerState other in states)
            {
                if (other != state) other.Stop();
            }
            state.Play();
            if (Weight == 0f && TargetWeight == 0f && FadeSpeed == 0f) SetWeight(1f);
            CurrentState = state;
            return state;
        }

        public T Play<T>(T state) where T : AnimancerState => (T)Play((AnimancerState)state);

        /// <summary>Fades the state in over fadeDuration while the others fade out.</summary>
        public AnimancerState Play(AnimancerState state, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            if (fadeDuration <= 0f) return Play(state);
            Adopt(state);
            // Apart from the two FromStart modes, mode is ignored here. Every fade takes
            // fadeDuration from the current weight, so FixedSpeed acts like FixedDuration. In
            // Animancer, FixedSpeed takes fadeDuration for a full change from 0 to 1.
            if (mode == FadeMode.FromStart || mode == FadeMode.NormalizedFromStart) state.Time = 0f;
            foreach (AnimancerState other in states)
            {
                if (other != state) other.StartFade(0f, fadeDuration);
            }
            state.IsPlaying = true;
            state.StartFade(1f, fadeDuration);
            if (Weight == 0f && TargetWeight == 0f && FadeSpeed == 0f) StartFade(1f, fadeDuration);
            CurrentState = state;
            return state;
        }

        public AnimancerState Play(AnimationClip clip) => Play(GetOrCreateState(clip));

        public AnimancerState Play(AnimationClip clip, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed) => Play(GetOrCreateState(clip), fadeDuration, mode);

        public AnimancerState GetOrCreateState(AnimationClip clip)
        {
            foreach (AnimancerState s in states)
            {
                if (s is ClipState cs && cs.Clip == clip) return s;
            }
            var state = new ClipState(clip);
            Adopt(state);
            return state;
        }

        public void Stop()
        {
            foreach (AnimancerState s in states) s.Stop();
            CurrentState = null;
        }

        public bool IsPlayingClip(AnimationClip clip)
        {
            foreach (AnimancerState s in states)
            {
                if (s.IsPlaying && s is ClipState cs && cs.Clip == clip) return true;
            }
            return false;
        }

        internal void Update(float deltaTime)
        {
            UpdateFade(deltaTime);
            foreach (AnimancerState s in states.ToArray())
            {
                s.Advance(deltaTime);
                if (s.IsPlaying && s.FadeSpeed == 0f && s.Weight == 0f && s.TargetWeight == 0f) s.IsPlaying = false;
            }
        }
    }

    /// <summary>The layers of a component; reading an index past the end adds layers up to it.</summary>
    public class AnimancerLayerList
    {
        private readonly AnimancerComponent root;
        private readonly List<AnimancerLayer> layers = new List<AnimancerLayer>();

        internal AnimancerLayerList(AnimancerComponent root) { this.root = root; }

        public int Count
        {
            get => layers.Count;
            set { while (layers.Count < value) layers.Add(new AnimancerLayer(root, layers.Count)); }
        }

        public AnimancerLayer this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
                Count = Math.Max(Count, index + 1);
                return layers[index];
            }
        }

        internal IEnumerable<AnimancerLayer> All => layers;
    }

    /// <summary>The graph of a component: pausing it stops time from advancing.</summary>
    public class AnimancerPlayable
    {
        private readonly AnimancerComponent root;
        internal AnimancerPlayable(AnimancerComponent root) { this.root = root; }

        public bool IsGraphPlaying { get; private set; } = true;
        public void PauseGraph() { IsGraphPlaying = false; }
        public void UnpauseGraph() { IsGraphPlaying = true; }

        /// <summary>Applies the current state without moving time (nothing to pose here).</summary>
        public void Evaluate() { }

        /// <summary>Moves every layer forward by deltaTime.</summary>
        public void Evaluate(float deltaTime) { root.Advance(deltaTime); }
    }

    public class AnimancerComponent : MonoBehaviour
    {
        [SerializeField] private Animator _Animator;
        private AnimancerLayerList layers;
        private AnimancerPlayable playable;

        public Animator Animator
        {
            get => _Animator;
            set => _Animator = value;
        }

        public AnimatorUpdateMode UpdateMode { get; set; } = AnimatorUpdateMode.Normal;
        public AnimancerLayerList Layers => layers ?? (layers = new AnimancerLayerList(this));
        public AnimancerPlayable Playable => playable ?? (playable = new AnimancerPlayable(this));
        public bool IsPlayableInitialized => playable != null;

        public AnimancerState Play(AnimationClip clip) => Layers[0].Play(clip);
        public AnimancerState Play(AnimationClip clip, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed) => Layers[0].Play(clip, fadeDuration, mode);
        public AnimancerState Play(AnimancerState state) => Layers[0].Play(state);
        public AnimancerState Play(AnimancerState state, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed) => Layers[0].Play(state, fadeDuration, mode);

        public void Stop()
        {
            foreach (AnimancerLayer layer in Layers.All) layer.Stop();
        }

        public bool IsPlaying(AnimationClip clip)
        {
            foreach (AnimancerLayer layer in Layers.All) if (layer.IsPlayingClip(clip)) return true;
            return false;
        }

        public void Evaluate() => Playable.Evaluate();
        public void Evaluate(float deltaTime) => Playable.Evaluate(deltaTime);

        internal void Advance(float deltaTime)
        {
            foreach (AnimancerLayer layer in new List<AnimancerLayer>(Layers.All)) layer.Update(deltaTime);
        }

        protected virtual void Update()
        {
            if (UpdateMode == AnimatorUpdateMode.AnimatePhysics || !Playable.IsGraphPlaying) return;
            Advance(UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        protected virtual void FixedUpdate()
        {
            if (UpdateMode != AnimatorUpdateMode.AnimatePhysics || !Playable.IsGraphPlaying) return;
            Advance(Time.fixedDeltaTime);
        }
    }
}
