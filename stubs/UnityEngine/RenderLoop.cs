// Stand-in glue: the per-frame work Unity does for rendering-side systems (particles, culling groups, video, profiler frames).
namespace UnityEngine
{
    /// <summary>The player loop calls Tick once per frame, after Update.</summary>
    internal static class RenderLoop
    {
        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            ParticleSystem.UpdateAll(deltaTime, unscaledDeltaTime);
            Video.VideoPlayer.UpdateAll(unscaledDeltaTime);
            CullingGroup.UpdateAll();
            Profiling.ProfilerSamples.EndFrame();
        }
    }
}
