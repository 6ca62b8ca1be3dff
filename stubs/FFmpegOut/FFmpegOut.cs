// Stand-in for FFmpegOut: CameraCapture and FrameRateController components. Settings are stored; nothing is recorded.
using UnityEngine;

namespace FFmpegOut
{
    public enum FFmpegPreset { H264Default, H264Nvidia, H264Lossless420, H264Lossless444, HevcDefault, HevcNvidia, ProRes422, ProRes4444, VP8Default, VP9Default, Hap, HapAlpha, HapQ }

    /// <summary>Would pipe the camera's frames to ffmpeg; here it only counts the frames it would send.</summary>
    public sealed class CameraCapture : MonoBehaviour
    {
        [SerializeField] private int _width = 1920;
        [SerializeField] private int _height = 1080;
        [SerializeField] private FFmpegPreset _preset = FFmpegPreset.H264Default;
        [SerializeField] private float _frameRate = 60f;

        public int width { get => _width; set => _width = value; }
        public int height { get => _height; set => _height = value; }
        public FFmpegPreset preset { get => _preset; set => _preset = value; }
        public float frameRate { get => _frameRate; set => _frameRate = value; }
        public int FrameCount { get; private set; }
        public bool IsRecording => isActiveAndEnabled;

        private void OnEnable() { FrameCount = 0; }
        private void Update() { FrameCount++; }
    }

    /// <summary>Locks the game to a fixed frame rate while recording (values stored).</summary>
    public sealed class FrameRateController : MonoBehaviour
    {
        [SerializeField] private float _frameRate = 60f;
        [SerializeField] private bool _offlineMode = true;

        public float frameRate { get => _frameRate; set => _frameRate = value; }
        public bool offlineMode { get => _offlineMode; set => _offlineMode = value; }
    }
}
