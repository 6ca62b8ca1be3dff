// Stand-in for Cinemachine: virtual cameras, their body/aim components, smooth paths and the brain that drives the Unity camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>Camera lens: field of view, orthographic size, clip planes and dutch (roll).</summary>
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;

        public static LensSettings Default { get { return new LensSettings(40f, 10f, 0.1f, 5000f, 0f); } }

        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV; OrthographicSize = orthographicSize; NearClipPlane = nearClip; FarClipPlane = farClip; Dutch = dutch;
        }

        public static LensSettings FromCamera(Camera fromCamera)
        {
            var lens = Default;
            if (fromCamera != null)
            {
                lens.FieldOfView = fromCamera.fieldOfView;
                lens.OrthographicSize = fromCamera.orthographicSize;
                lens.NearClipPlane = fromCamera.nearClipPlane;
                lens.FarClipPlane = fromCamera.farClipPlane;
            }
            return lens;
        }

        public static LensSettings Lerp(LensSettings a, LensSettings b, float t)
        {
            t = Mathf.Clamp01(t);
            return new LensSettings(Mathf.Lerp(a.FieldOfView, b.FieldOfView, t), Mathf.Lerp(a.OrthographicSize, b.OrthographicSize, t),
                Mathf.Lerp(a.NearClipPlane, b.NearClipPlane, t), Mathf.Lerp(a.FarClipPlane, b.FarClipPlane, t), Mathf.Lerp(a.Dutch, b.Dutch, t));
        }
    }

    /// <summary>The camera pose and lens a virtual camera computes.</summary>
    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 ReferenceUp;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 PositionCorrection;
        public Quaternion OrientationCorrection;
        public Vector3 FinalPosition { get { return RawPosition + PositionCorrection; } }
        /// <summary>
        /// FinalOrientation here ignores Lens.Dutch, so a dutch value never rolls the camera. In
        /// Cinemachine, a nonzero Dutch is applied as a roll about the forward axis on top of the
        /// corrected orientation.
        /// </summary>
        public Quaternion FinalOrientation { get { return RawOrientation * OrientationCorrection; } }

        public static CameraState Default
        {
            get
            {
                return new CameraState { Lens = LensSettings.Default, ReferenceUp = new Vector3(0f, 1f, 0f), RawOrientation = Quaternion.identity, OrientationCorrection = Quaternion.identity };
            }
        }
    }

    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform LookAt { get; set; }
        Transform Follow { get; set; }
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
        bool IsValid { get; }
        void UpdateCameraState(Vector3 worldUp, float deltaTime);
    }

    /// <summary>Registry of the enabled virtual cameras and the brains.</summary>
    public sealed class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
        public enum UpdateFilter { Fixed, Late, Smart = 8 }

        static readonly CinemachineCore s_Instance = new CinemachineCore();
        public static CinemachineCore Instance { get { return s_Instance; } }
        public static readonly string kVersionString = "2.8.9";

        internal readonly List<CinemachineVirtualCameraBase> activeCameras = new List<CinemachineVirtualCameraBase>();
        internal readonly List<CinemachineBrain> brains = new List<CinemachineBrain>();

        public int VirtualCameraCount { get { return activeCameras.Count; } }
        public CinemachineVirtualCameraBase GetVirtualCamera(int index) { SortCameras(); return activeCameras[index]; }
        public int BrainCount { get { return brains.Count; } }
        public CinemachineBrain GetActiveBrain(int index) { return brains[index]; }

        internal void SortCameras() { activeCameras.Sort((a, b) => b.Priority.CompareTo(a.Priority)); }

        public bool IsLive(ICinemachineCamera vcam)
        {
            foreach (var b in brains) if (b != null && b.ActiveVirtualCamera == vcam) return true;
            return false;
        }
    }

    /// <summary>Base of virtual cameras: priority, targets and the computed state.</summary>
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;
        public CameraState m_State = CameraState.Default;

        public string Name { get { return name; } }
        public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }
        public virtual CameraState State { get { return m_State; } }
        public GameObject VirtualCameraGameObject { get { return this == null ? null : gameObject; } }
        public bool IsValid { get { return this != null; } }
        public bool PreviousStateIsValid { get; set; }
        public bool IsLive { get { return CinemachineCore.Instance.IsLive(this); } }

        public abstract void InternalUpdateCameraState(Vector3 worldUp, float deltaTime);
        public void UpdateCameraState(Vector3 worldUp, float deltaTime) { InternalUpdateCameraState(worldUp, deltaTime); }
        public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta) { }
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot) { transform.position = pos; transform.rotation = rot; m_State.RawPosition = pos; m_State.RawOrientation = rot; }
        /// <summary>
        /// This is empty in this stub. In Cinemachine it makes this camera win ties with cameras of
        /// equal priority. Here ties are settled only by list order in FindActiveVirtualCamera.
        /// </summary>
        public void MoveToTopOfPrioritySubqueue() { }

        protected virtual void OnEnable() { if (!CinemachineCore.Instance.activeCameras.Contains(this)) CinemachineCore.Instance.activeCameras.Add(this); }
        protected virtual void OnDisable() { CinemachineCore.Instance.activeCameras.Remove(this); }
        protected virtual void OnDestroy() { CinemachineCore.Instance.activeCameras.Remove(this); }

        /// <summary>Makes sure the camera is registered even if OnEnable was not run (cameras made in code).</summary>
        internal void EnsureRegistered() { if (!CinemachineCore.Instance.activeCameras.Contains(this)) CinemachineCore.Instance.activeCameras.Add(this); }
    }

    /// <summary>A pipeline stage (body, aim, noise) of a virtual camera.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        protected const float Epsilon = 0.0001f;

        CinemachineVirtualCameraBase m_Vcam;
        public CinemachineVirtualCameraBase VirtualCamera
        {
            get { if (m_Vcam == null) m_Vcam = GetComponent<CinemachineVirtualCameraBase>(); if (m_Vcam == null && transform.parent != null) m_Vcam = transform.parent.GetComponent<CinemachineVirtualCameraBase>(); return m_Vcam; }
            internal set { m_Vcam = value; }
        }
        public Transform FollowTarget { get { var v = VirtualCamera; return v != null ? v.Follow : null; } }
        public Transform LookAtTarget { get { var v = VirtualCamera; return v != null ? v.LookAt : null; } }
        public Vector3 FollowTargetPosition { get { var t = FollowTarget; return t != null ? t.position : new Vector3(); } }
        public Vector3 LookAtTargetPosition { get { var t = LookAtTarget; return t != null ? t.position : new Vector3(); } }
        public CameraState VcamState { get { var v = VirtualCamera; return v != null ? v.State : CameraState.Default; } }

        public abstract bool IsValid { get; }
        public abstract CinemachineCore.Stage Stage { get; }
        public virtual bool BodyAppliesAfterAim { get { return false; } }
        public virtual void PrePipelineMutateCameraState(ref CameraState curState, float deltaTime) { }
        public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
        public virtual void OnTargetObjectWarped(Transform target, Vector3 positionDelta) { }
        public virtual float GetMaxDampTime() { return 0f; }
    }

    /// <summary>
    /// A virtual camera: starts from its transform, applies its body then aim components and stores the
    /// result; the brain copies the live camera's state onto the Unity camera.
    /// </summary>
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        readonly List<CinemachineComponentBase> m_Components = new List<CinemachineComponentBase>();

        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }

        List<CinemachineComponentBase> LiveComponents()
        {
            m_Components.RemoveAll(c => c == null);
            foreach (var c in GetComponents<CinemachineComponentBase>()) if (c != null && !m_Components.Contains(c)) m_Components.Add(c);
            m_Components.Sort((a, b) => a.Stage.CompareTo(b.Stage));
            return m_Components;
        }

        public CinemachineComponentBase[] GetComponentPipeline() { return LiveComponents().ToArray(); }

        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (var c in LiveComponents()) if (c.Stage == stage) return c;
            return null;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (var c in LiveComponents()) if (c is T t) return t;
            return null;
        }

        /// <summary>Adds a component of type T, replacing any component of the same stage.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            var component = gameObject.AddComponent<T>();
            component.VirtualCamera = this;
            foreach (var c in LiveComponents().ToArray())
            {
                if (c != component && c.Stage == component.Stage)
                {
                    m_Components.Remove(c);
                    Destroy(c);
                }
            }
            if (!m_Components.Contains(component)) m_Components.Add(component);
            EnsureRegistered();
            return component;
        }

        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            foreach (var c in LiveComponents().ToArray()) if (c is T) { m_Components.Remove(c); Destroy(c); }
        }

        public void InvalidateComponentPipeline() { m_Components.Clear(); }

        public override void InternalUpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            var state = CameraState.Default;
            state.Lens = m_Lens;
            state.ReferenceUp = worldUp;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;
            foreach (var c in LiveComponents())
            {
                if (c == null || !c.enabled || !c.IsValid) continue;
                c.PrePipelineMutateCameraState(ref state, deltaTime);
            }
            foreach (var c in LiveComponents())
            {
                if (c == null || !c.enabled || !c.IsValid) continue;
                c.MutateCameraState(ref state, deltaTime);
            }
            m_State = state;
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;
            PreviousStateIsValid = true;
        }

        protected override void OnEnable() { base.OnEnable(); }
    }

    /// <summary>Aims the camera straight at the LookAt target.</summary>
    public class CinemachineHardLookAt : CinemachineComponentBase
    {
        public override bool IsValid { get { return enabled && LookAtTarget != null; } }
        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Aim; } }

        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            if (!IsValid) return;
            Vector3 dir = LookAtTargetPosition - curState.RawPosition;
            if (dir.sqrMagnitude > Epsilon) curState.RawOrientation = Quaternion.LookRotation(dir, curState.ReferenceUp);
        }
    }

    /// <summary>Base of paths: positions, tangents and orientations along a curve, in path units or distance.</summary>
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        [Serializable]
        public class Appearance
        {
            public Color pathColor = new Color(0f, 1f, 0f, 1f);
            public Color inactivePathColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            public float width = 0.2f;
        }

        public int m_Resolution = 20;
        public Appearance m_Appearance = new Appearance();

        public abstract float MinPos { get; }
        public abstract float MaxPos { get; }
        public abstract bool Looped { get; }
        public abstract int DistanceCacheSampleStepsPerSegment { get; }

        public abstract Vector3 EvaluateLocalPosition(float pos);
        public abstract Vector3 EvaluateLocalTangent(float pos);
        public abstract Quaternion EvaluateLocalOrientation(float pos);

        public virtual Vector3 EvaluatePosition(float pos) { return transform.TransformPoint(EvaluateLocalPosition(pos)); }
        public virtual Vector3 EvaluateTangent(float pos) { return transform.rotation * EvaluateLocalTangent(pos); }
        public virtual Quaternion EvaluateOrientation(float pos) { return transform.rotation * EvaluateLocalOrientation(pos); }

        public virtual float StandardizePos(float pos)
        {
            if (Looped && MaxPos > 0f)
            {
                pos = pos % MaxPos;
                if (pos < 0f) pos += MaxPos;
                return pos;
            }
            return Mathf.Clamp(pos, 0f, MaxPos);
        }

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units) { return EvaluatePosition(ToNativePathUnits(pos, units)); }
        public Vector3 EvaluateTangentAtUnit(float pos, PositionUnits units) { return EvaluateTangent(ToNativePathUnits(pos, units)); }
        public Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units) { return EvaluateOrientation(ToNativePathUnits(pos, units)); }

        // Distance cache: cumulative length sampled DistanceCacheSampleStepsPerSegment times per unit.
        float[] m_DistanceAt;
        float m_CachedStep;
        int m_CachedHash;

        public void InvalidateDistanceCache() { m_DistanceAt = null; }
        protected virtual int PathHash() { return 0; }

        bool EnsureCache()
        {
            int steps = Math.Max(1, DistanceCacheSampleStepsPerSegment);
            int hash = PathHash() ^ steps;
            if (m_DistanceAt != null && hash == m_CachedHash) return true;
            float range = MaxPos - MinPos;
            if (range <= 0f) { m_DistanceAt = null; return false; }
            int count = Math.Max(1, Mathf.RoundToInt(range * steps));
            m_CachedStep = range / count;
            m_DistanceAt = new float[count + 1];
            Vector3 prev = EvaluatePosition(MinPos);
            for (int i = 1; i <= count; i++)
            {
                Vector3 p = EvaluatePosition(MinPos + i * m_CachedStep);
                m_DistanceAt[i] = m_DistanceAt[i - 1] + Vector3.Distance(prev, p);
                prev = p;
            }
            m_CachedHash = hash;
            return true;
        }

        public float PathLength { get { return EnsureCache() ? m_DistanceAt[m_DistanceAt.Length - 1] : 0f; } }

        public float StandardizePathDistance(float distance)
        {
            float length = PathLength;
            if (length < 0.0001f) return 0f;
            if (Looped) { distance = distance % length; if (distance < 0f) distance += length; return distance; }
            return Mathf.Clamp(distance, 0f, length);
        }

        public float FromPathNativeUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return pos;
            float length = PathLength;
            if (!EnsureCache() || length < 0.0001f) return 0f;
            float p = StandardizePos(pos) - MinPos;
            float idx = p / m_CachedStep;
            int i = Mathf.Clamp(Mathf.FloorToInt(idx), 0, m_DistanceAt.Length - 1);
            int j = Math.Min(i + 1, m_DistanceAt.Length - 1);
            float d = Mathf.Lerp(m_DistanceAt[i], m_DistanceAt[j], idx - i);
            return units == PositionUnits.Normalized ? d / length : d;
        }

        public float ToNativePathUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits) return pos;
            float length = PathLength;
            if (!EnsureCache() || length < 0.0001f) return MinPos;
            float d = units == PositionUnits.Normalized ? pos * length : pos;
            d = StandardizePathDistance(d);
            int lo = 0, hi = m_DistanceAt.Length - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (m_DistanceAt[mid] <= d) lo = mid; else hi = mid; }
            float seg = m_DistanceAt[hi] - m_DistanceAt[lo];
            float t = seg > 0.0001f ? (d - m_DistanceAt[lo]) / seg : 0f;
            return MinPos + (lo + t) * m_CachedStep;
        }

        /// <summary>Path position (native units) nearest to p, searched by sampling then refining.</summary>
        public virtual float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            float best = MinPos, bestDist = float.MaxValue;
            int steps = Math.Max(1, stepsPerSegment);
            float step = 1f / steps;
            for (float pos = MinPos; pos <= MaxPos + step * 0.5f; pos += step)
            {
                float d = (EvaluatePosition(pos) - p).sqrMagnitude;
                if (d < bestDist) { bestDist = d; best = pos; }
            }
            float lo = Mathf.Max(MinPos, best - step), hi = Mathf.Min(MaxPos, best + step);
            for (int k = 0; k < 20; k++)
            {
                float a = lo + (hi - lo) / 3f, b = hi - (hi - lo) / 3f;
                if ((EvaluatePosition(a) - p).sqrMagnitude < (EvaluatePosition(b) - p).sqrMagnitude) hi = b; else lo = a;
            }
            return (lo + hi) * 0.5f;
        }
    }

    /// <summary>A smooth curve through waypoints (Catmull-Rom through each point); path units are waypoint indices.</summary>
    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public float roll;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override float MinPos { get { return 0f; } }
        public override float MaxPos
        {
            get
            {
                int count = m_Waypoints == null ? 0 : m_Waypoints.Length - 1;
                if (count < 1) return 0f;
                return m_Looped ? count + 1 : count;
            }
        }
        public override bool Looped { get { return m_Looped; } }
        public override int DistanceCacheSampleStepsPerSegment { get { return m_Resolution; } }

        protected override int PathHash()
        {
            int h = m_Looped ? 1 : 0;
            if (m_Waypoints != null) foreach (var w in m_Waypoints) h = h * 31 + w.position.GetHashCode() + w.roll.GetHashCode();
            return h;
        }

        Vector3 Point(int i)
        {
            int n = m_Waypoints.Length;
            if (m_Looped) { i %= n; if (i < 0) i += n; }
            else i = Mathf.Clamp(i, 0, n - 1);
            return m_Waypoints[i].position;
        }

        void Segment(float pos, out int index, out float t)
        {
            pos = StandardizePos(pos);
            index = Mathf.FloorToInt(pos);
            if (!m_Looped && index >= m_Waypoints.Length - 1) index = Math.Max(0, m_Waypoints.Length - 2);
            t = pos - index;
        }

        public override Vector3 EvaluateLocalPosition(float pos)
        {
            if (m_Waypoints == null || m_Waypoints.Length == 0) return new Vector3();
            if (m_Waypoints.Length == 1) return m_Waypoints[0].position;
            int i; float t;
            Segment(pos, out i, out t);
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        public override Vector3 EvaluateLocalTangent(float pos)
        {
            if (m_Waypoints == null || m_Waypoints.Length < 2) return new Vector3(0f, 0f, 1f);
            int i; float t;
            Segment(pos, out i, out t);
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            float t2 = t * t;
            return 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t2));
        }

        public override Quaternion EvaluateLocalOrientation(float pos)
        {
            Vector3 fwd = EvaluateLocalTangent(pos);
            if (fwd.sqrMagnitude < 0.0001f) return Quaternion.identity;
            float roll = 0f;
            if (m_Waypoints != null && m_Waypoints.Length > 1)
            {
                int i; float t;
                Segment(pos, out i, out t);
                int n = m_Waypoints.Length;
                float r1 = m_Waypoints[((i % n) + n) % n].roll;
                float r2 = m_Waypoints[m_Looped ? (((i + 1) % n) + n) % n : Math.Min(i + 1, n - 1)].roll;
                roll = Mathf.Lerp(r1, r2, t);
            }
            Quaternion q = Quaternion.LookRotation(fwd, new Vector3(0f, 1f, 0f));
            return q * Quaternion.AngleAxis(roll, new Vector3(0f, 0f, 1f));
        }
    }

    /// <summary>Body stage: places the camera on a path at m_PathPosition, plus m_PathOffset in path space.</summary>
    public class CinemachineTrackedDolly : CinemachineComponentBase
    {
        public enum CameraUpMode { Default, Path, PathNoRoll, FollowTarget, FollowTargetNoRoll }

        [Serializable]
        public struct AutoDolly
        {
            public bool m_Enabled;
            public float m_PositionOffset;
            public int m_SearchRadius;
            public int m_SearchResolution;
            public AutoDolly(bool enabled, float positionOffset, int searchRadius, int stepsPerSegment)
            {
                m_Enabled = enabled; m_PositionOffset = positionOffset; m_SearchRadius = searchRadius; m_SearchResolution = stepsPerSegment;
            }
        }

        public CinemachinePathBase m_Path;
        public float m_PathPosition;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.PathUnits;
        public Vector3 m_PathOffset = new Vector3();
        /// <summary>
        /// The X, Y and Z damping values and the pitch, yaw and roll damping values are never read
        /// in this stub, so the camera snaps to the path each update. Cinemachine smooths the
        /// position and rotation changes by these times.
        /// </summary>
        public float m_XDamping;
        public float m_YDamping;
        public float m_ZDamping = 1f;
        public CameraUpMode m_CameraUp = CameraUpMode.Default;
        public float m_PitchDamping;
        public float m_YawDamping;
        public float m_RollDamping;
        public AutoDolly m_AutoDolly = new AutoDolly(false, 0f, 2, 5);

        public override bool IsValid { get { return enabled && m_Path != null; } }
        public override CinemachineCore.Stage Stage { get { return CinemachineCore.Stage.Body; } }

        /// <summary>
        /// Position and orientation are set directly from the path with no damping. With auto-dolly
        /// on, the stub searches the whole path for the closest point every update.
        /// </summary>
        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            if (!IsValid) return;
            if (m_AutoDolly.m_Enabled && FollowTarget != null)
            {
                float closest = m_Path.FindClosestPoint(FollowTargetPosition, 0, m_AutoDolly.m_SearchRadius, m_AutoDolly.m_SearchResolution);
                m_PathPosition = m_Path.FromPathNativeUnits(closest, m_PositionUnits) + m_AutoDolly.m_PositionOffset;
            }
            float pos = m_Path.ToNativePathUnits(m_PathPosition, m_PositionUnits);
            Quaternion pathOrientation = m_Path.EvaluateOrientation(pos);
            curState.RawPosition = m_Path.EvaluatePosition(pos) + pathOrientation * m_PathOffset;

            switch (m_CameraUp)
            {
                case CameraUpMode.Path:
                    curState.RawOrientation = pathOrientation;
                    curState.ReferenceUp = pathOrientation * new Vector3(0f, 1f, 0f);
                    break;
                case CameraUpMode.PathNoRoll:
                    curState.RawOrientation = Quaternion.LookRotation(pathOrientation * new Vector3(0f, 0f, 1f), curState.ReferenceUp);
                    break;
                case CameraUpMode.FollowTarget:
                    if (FollowTarget != null) { curState.RawOrientation = FollowTarget.rotation; curState.ReferenceUp = FollowTarget.rotation * new Vector3(0f, 1f, 0f); }
                    break;
                case CameraUpMode.FollowTargetNoRoll:
                    if (FollowTarget != null) curState.RawOrientation = Quaternion.LookRotation(FollowTarget.rotation * new Vector3(0f, 0f, 1f), curState.ReferenceUp);
                    break;
            }
        }
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear, Custom }
        public Style m_Style;
        public float m_Time;
        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }
        public float BlendTime { get { return m_Style == Style.Cut ? 0f : m_Time; } }
    }

    /// <summary>
    /// Sits on the Unity camera. Each LateUpdate (or ManualUpdate) it picks the enabled virtual camera with
    /// the highest priority, updates it and copies its position, rotation and lens onto the camera.
    /// </summary>
    [DisallowMultipleComponent]
    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }
        public enum BrainUpdateMethod { FixedUpdate, LateUpdate }

        /// <summary>
        /// m_ShowDebugText and m_ShowCameraFrustum have no effect in this stub. In Cinemachine they
        /// draw the live camera's name and the frustum gizmo.
        /// </summary>
        public bool m_ShowDebugText;
        public bool m_ShowCameraFrustum = true;
        /// <summary>
        /// m_IgnoreTimeScale is never read here; ManualUpdate always passes Time.deltaTime.
        /// Cinemachine uses unscaled time when this is set.
        /// </summary>
        public bool m_IgnoreTimeScale;
        public Transform m_WorldUpOverride;
        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        /// <summary>
        /// m_BlendUpdateMethod and m_DefaultBlend are never used, because this stub does no
        /// blending.
        /// </summary>
        public BrainUpdateMethod m_BlendUpdateMethod = BrainUpdateMethod.LateUpdate;
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        ICinemachineCamera m_Active;

        public Camera OutputCamera { get { return GetComponent<Camera>(); } }
        public ICinemachineCamera ActiveVirtualCamera { get { return m_Active; } }
        /// <summary>
        /// This is always false in this stub, because a change of active camera is an instant cut.
        /// Cinemachine blends from the old camera to the new one over the blend time and reports
        /// true meanwhile.
        /// </summary>
        public bool IsBlending { get { return false; } }
        public CameraState CurrentCameraState { get; private set; } = CameraState.Default;
        public Vector3 DefaultWorldUp { get { return m_WorldUpOverride != null ? m_WorldUpOverride.up : new Vector3(0f, 1f, 0f); } }

        protected virtual void OnEnable() { if (!CinemachineCore.Instance.brains.Contains(this)) CinemachineCore.Instance.brains.Add(this); }
        protected virtual void OnDisable() { CinemachineCore.Instance.brains.Remove(this); m_Active = null; }
        protected virtual void OnDestroy() { CinemachineCore.Instance.brains.Remove(this); }

        /// <summary>
        /// Every update method other than ManualUpdate is driven from LateUpdate here, including
        /// FixedUpdate and SmartUpdate. In Cinemachine the FixedUpdate and SmartUpdate methods can
        /// update cameras in FixedUpdate.
        /// </summary>
        void LateUpdate() { if (m_UpdateMethod != UpdateMethod.ManualUpdate) ManualUpdate(); }
        /// <summary>
        /// FixedUpdate does nothing in this stub.
        /// </summary>
        void FixedUpdate() { }

        public bool IsLive(ICinemachineCamera vcam) { return vcam != null && vcam == m_Active; }

        /// <summary>The enabled virtual camera with the highest priority (ties: the most recently enabled).</summary>
        public ICinemachineCamera FindActiveVirtualCamera()
        {
            CinemachineVirtualCameraBase best = null;
            var cams = CinemachineCore.Instance.activeCameras;
            cams.RemoveAll(c => c == null);
            foreach (var c in cams)
            {
                if (!c.isActiveAndEnabled) continue;
                if (best == null || c.Priority >= best.Priority) best = c;
            }
            return best;
        }

        public void ManualUpdate()
        {
            if (!CinemachineCore.Instance.brains.Contains(this)) CinemachineCore.Instance.brains.Add(this);
            // The highest-priority camera is taken as live at once, with no blend from the
            // previous camera.
            m_Active = FindActiveVirtualCamera();
            if (m_Active == null) return;
            m_Active.UpdateCameraState(DefaultWorldUp, Time.deltaTime);
            var state = m_Active.State;
            CurrentCameraState = state;
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;
            var cam = OutputCamera;
            if (cam != null)
            {
                cam.fieldOfView = state.Lens.FieldOfView;
                cam.orthographicSize = state.Lens.OrthographicSize;
                cam.nearClipPlane = state.Lens.NearClipPlane;
                cam.farClipPlane = state.Lens.FarClipPlane;
            }
        }
    }
}
