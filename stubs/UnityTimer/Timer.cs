// Stand-in for Unity Timer (Timer.Register): callbacks after a delay, driven by a hidden manager MonoBehaviour in the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Timer
{
    public float duration { get; private set; }
    public bool isLooped { get; set; }
    public bool isCompleted { get; private set; }
    public bool usesRealTime { get; private set; }
    public bool isPaused => timeElapsedBeforePause.HasValue;
    public bool isCancelled => timeElapsedBeforeCancel.HasValue;
    public bool isDone => isCompleted || isCancelled || isOwnerDestroyed;

    private static TimerManager manager;

    private readonly Action onComplete;
    private readonly Action<float> onUpdate;
    private readonly MonoBehaviour autoDestroyOwner;
    private readonly bool hasAutoDestroyOwner;
    private float startTime;
    private float lastUpdateTime;
    private float? timeElapsedBeforeCancel;
    private float? timeElapsedBeforePause;

    private bool isOwnerDestroyed => hasAutoDestroyOwner && autoDestroyOwner == null;

    private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool usesRealTime, MonoBehaviour autoDestroyOwner)
    {
        this.duration = duration;
        this.onComplete = onComplete;
        this.onUpdate = onUpdate;
        this.isLooped = isLooped;
        this.usesRealTime = usesRealTime;
        this.autoDestroyOwner = autoDestroyOwner;
        hasAutoDestroyOwner = !ReferenceEquals(autoDestroyOwner, null);
        startTime = GetWorldTime();
        lastUpdateTime = startTime;
    }

    /// <summary>Calls onComplete once duration seconds have passed (scaled time unless useRealTime), onUpdate every frame with the elapsed time.</summary>
    public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null, bool isLooped = false, bool useRealTime = false, MonoBehaviour autoDestroyOwner = null)
    {
        // Unlike the library, which first looks for a TimerManager already in the scene, this stub
        // creates a new manager whenever its own static field is null.
        if (manager == null)
        {
            var go = new GameObject("TimerManager");
            UnityEngine.Object.DontDestroyOnLoad(go);
            manager = go.AddComponent<TimerManager>();
        }
        var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime, autoDestroyOwner);
        manager.RegisterTimer(timer);
        return timer;
    }

    public static void Cancel(Timer timer) { timer?.Cancel(); }
    public static void Pause(Timer timer) { timer?.Pause(); }
    public static void Resume(Timer timer) { timer?.Resume(); }

    public static void CancelAllRegisteredTimers() { if (manager != null) manager.CancelAllTimers(); }
    public static void PauseAllRegisteredTimers() { if (manager != null) manager.PauseAllTimers(); }
    public static void ResumeAllRegisteredTimers() { if (manager != null) manager.ResumeAllTimers(); }

    public void Cancel()
    {
        if (isDone) return;
        timeElapsedBeforeCancel = GetTimeElapsed();
        timeElapsedBeforePause = null;
    }

    public void Pause()
    {
        if (isPaused || isDone) return;
        timeElapsedBeforePause = GetTimeElapsed();
    }

    public void Resume()
    {
        if (!isPaused || isDone) return;
        timeElapsedBeforePause = null;
    }

    public float GetTimeElapsed()
    {
        if (isCompleted || GetWorldTime() >= GetFireTime()) return duration;
        return timeElapsedBeforeCancel ?? timeElapsedBeforePause ?? GetWorldTime() - startTime;
    }

    public float GetTimeRemaining() => duration - GetTimeElapsed();
    public float GetRatioComplete() => duration <= 0f ? 1f : GetTimeElapsed() / duration;
    public float GetRatioRemaining() => duration <= 0f ? 0f : GetTimeRemaining() / duration;

    private float GetWorldTime() => usesRealTime ? Time.realtimeSinceStartup : Time.time;
    private float GetFireTime() => startTime + duration;
    private float GetTimeDelta() => GetWorldTime() - lastUpdateTime;

    private void Update()
    {
        if (isDone) return;
        if (isPaused)
        {
            // Shift the start so the paused span does not count.
            startTime += GetTimeDelta();
            lastUpdateTime = GetWorldTime();
            return;
        }
        lastUpdateTime = GetWorldTime();
        onUpdate?.Invoke(GetTimeElapsed());

        if (GetWorldTime() >= GetFireTime())
        {
            onComplete?.Invoke();
            if (isLooped) startTime = GetWorldTime();
            else isCompleted = true;
        }
    }

    /// <summary>Hidden object that updates the registered timers once per frame.</summary>
    private class TimerManager : MonoBehaviour
    {
        private List<Timer> timers = new List<Timer>();
        private readonly List<Timer> timersToAdd = new List<Timer>();

        public void RegisterTimer(Timer timer)
        {
            timersToAdd.Add(timer);
        }

        public void CancelAllTimers()
        {
            foreach (Timer timer in timers) timer.Cancel();
            foreach (Timer timer in timersToAdd) timer.Cancel();
            timers = new List<Timer>();
            timersToAdd.Clear();
        }

        public void PauseAllTimers()
        {
            foreach (Timer timer in timers) timer.Pause();
            foreach (Timer timer in timersToAdd) timer.Pause();
        }

        public void ResumeAllTimers()
        {
            foreach (Timer timer in timers) timer.Resume();
            foreach (Timer timer in timersToAdd) timer.Resume();
        }

        private void Update()
        {
            UpdateAllTimers();
        }

        private void UpdateAllTimers()
        {
            if (timersToAdd.Count > 0)
            {
                timers.AddRange(timersToAdd);
                timersToAdd.Clear();
            }
            foreach (Timer timer in timers) timer.Update();
            timers.RemoveAll(t => t.isDone);
        }
    }
}

public static class TimerExtensions
{
    /// <summary>Registers a timer owned by the behaviour: it stops when the behaviour is destroyed.</summary>
    public static Timer AttachTimer(this MonoBehaviour behaviour, float duration, Action onComplete, Action<float> onUpdate = null, bool isLooped = false, bool useRealTime = false)
    {
        return Timer.Register(duration, onComplete, onUpdate, isLooped, useRealTime, behaviour);
    }
}
