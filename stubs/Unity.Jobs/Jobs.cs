// Stand-in for Unity.Jobs and Unity.Burst: jobs run at once on the calling thread; Burst attributes are markers.
using System;
using System.Reflection;
using Unity.Collections;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }
    public interface IJobFor { void Execute(int index); }

    /// <summary>Jobs finish inside Schedule, so a handle is always complete.</summary>
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void CompleteAll(ref JobHandle job0, ref JobHandle job1) { }
        public static void CompleteAll(ref JobHandle job0, ref JobHandle job1, ref JobHandle job2) { }
        public static void CompleteAll(NativeArray<JobHandle> jobs) { }
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => default;
        public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs) => default;
        public static void ScheduleBatchedJobs() { }
        public static bool CheckFenceIsDependencyOrDidSyncFence(JobHandle jobHandle, JobHandle dependsOn) => true;
    }

    internal static class JobRunner
    {
        /// <summary>Disposes the NativeArray fields marked [DeallocateOnJobCompletion], as the job system does.</summary>
        internal static void Deallocate<T>(ref T job) where T : struct
        {
            object boxed = job;
            bool changed = false;
            foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.GetCustomAttribute<DeallocateOnJobCompletionAttribute>() == null) continue;
                var value = f.GetValue(boxed);
                if (value is IDisposable d)
                {
                    d.Dispose();
                    f.SetValue(boxed, value);
                    changed = true;
                }
            }
            if (changed) job = (T)boxed;
        }
    }

    public static class IJobExtensions
    {
        /// <summary>
        /// dependsOn is ignored and the job has already finished when the handle comes back, so its
        /// NativeArrays can be read without Complete, which Unity's safety checks would reject.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            jobData.Execute();
            JobRunner.Deallocate(ref jobData);
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob
        {
            jobData.Execute();
            JobRunner.Deallocate(ref jobData);
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // innerloopBatchCount is ignored and indices run one at a time in ascending order on
            // the calling thread, whereas Unity splits them into batches over worker threads with
            // no fixed order.
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            JobRunner.Deallocate(ref jobData);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor => Schedule(jobData, arrayLength, 1);
    }

    public static class IJobForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, JobHandle dependency) where T : struct, IJobFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            JobRunner.Deallocate(ref jobData);
            return default;
        }

        public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency) where T : struct, IJobFor
            => Schedule(jobData, arrayLength, dependency);

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobFor => Schedule(jobData, arrayLength, default);
    }
}

namespace Unity.Burst
{
    public enum FloatMode { Default, Strict, Deterministic, Fast }
    public enum FloatPrecision { Standard, High, Medium, Low }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
        public BurstCompileAttribute(FloatPrecision floatPrecision, FloatMode floatMode) { FloatPrecision = floatPrecision; FloatMode = floatMode; }
        public FloatMode FloatMode { get; set; }
        public FloatPrecision FloatPrecision { get; set; }
        public bool CompileSynchronously { get; set; }
        public bool Debug { get; set; }
        public bool DisableSafetyChecks { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class BurstDiscardAttribute : Attribute { }
}

namespace Unity.Burst.Intrinsics
{
    /// <summary>Marker so `using Unity.Burst.Intrinsics;` resolves; the game calls no intrinsics.</summary>
    public static class Common
    {
        public static void Pause() { }
    }
}
