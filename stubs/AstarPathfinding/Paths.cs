// Stand-in for A* Pathfinding Project's paths, Seeker and path modifiers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState { NotCalculated = 0, Error = 1, Complete = 2, Partial = 3 }

    public enum PathState { Created = 0, PathQueue = 1, Processing = 2, ReturnQueue = 3, Returned = 4 }

    public abstract class Path
    {
        public OnPathDelegate callback;
        public OnPathDelegate immediateCallback;
        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath = new List<Vector3>();
        public NNConstraint nnConstraint = NNConstraint.Default;
        public int enabledTags = -1;
        public float duration;
        public string errorLog = "";
        public PathCompleteState CompleteState { get; set; }
        public PathState PipelineState { get; internal set; }
        public bool error => CompleteState == PathCompleteState.Error;
        public float searchedNodes;

        public bool IsDone() => PipelineState == PathState.Returned;

        public void FailWithError(string msg)
        {
            errorLog += msg;
            CompleteState = PathCompleteState.Error;
        }

        public float GetTotalLength()
        {
            float total = 0f;
            for (int i = 1; i < vectorPath.Count; i++) total += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return total;
        }

        /// <summary>
        /// Both do nothing in this stub, so no path is ever pooled; in A* Pathfinding Project they
        /// count claims and hand a path back to the pool once every claim has been released.
        /// </summary>
        public void Claim(object o) { }
        public void Release(object o, bool silent = false) { }

        /// <summary>Marks the path done and runs its callbacks (used by AstarPath).</summary>
        internal void ReturnPath()
        {
            PipelineState = PathState.Returned;
            immediateCallback?.Invoke(this);
            callback?.Invoke(this);
        }
    }

    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;
        public Vector3 startPoint;
        public Vector3 endPoint;
        public GraphNode startNode;
        public GraphNode endNode;
        public bool calculatePartial;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath
            {
                originalStartPoint = start,
                originalEndPoint = end,
                startPoint = start,
                endPoint = end,
                callback = callback
            };
        }
    }

    /// <summary>Requests paths for its object and runs them through the modifiers attached to it.</summary>
    public class Seeker : MonoBehaviour
    {
        public bool drawGizmos = true;
        public bool detailedGizmos;
        public OnPathDelegate pathCallback;
        public OnPathDelegate preProcessPath;
        public OnPathDelegate postProcessPath;
        public int traversableTags = -1;
        public int[] tagPenalties = new int[32];

        protected Path path;
        private Path prevPath;
        private OnPathDelegate tmpPathCallback;
        private readonly List<IPathModifier> modifiers = new List<IPathModifier>();

        public Path GetCurrentPath() => path;

        public bool IsDone() => path == null || path.PipelineState >= PathState.Returned;

        public void RegisterModifier(IPathModifier modifier)
        {
            if (!modifiers.Contains(modifier)) modifiers.Add(modifier);
            modifiers.Sort((a, b) => a.Order.CompareTo(b.Order));
        }

        public void DeregisterModifier(IPathModifier modifier) => modifiers.Remove(modifier);

        /// <summary>
        /// The pool argument is ignored in this stub; in the library it lets the canceled path go
        /// back to the pool.
        /// </summary>
        public void CancelCurrentPathRequest(bool pool = true)
        {
            if (!IsDone())
            {
                path.FailWithError("Canceled by script (Seeker.CancelCurrentPathRequest)");
                tmpPathCallback = null;
            }
        }

        public Path StartPath(Vector3 start, Vector3 end) => StartPath(start, end, null);

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            return StartPath(ABPath.Construct(start, end, null), callback);
        }

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            if (path != null && path.PipelineState <= PathState.Processing && path.CompleteState != PathCompleteState.Error)
            {
                path.FailWithError("Canceled path because a new one was requested");
            }
            p.enabledTags = traversableTags;
            p.callback += OnPathComplete;
            prevPath = path;
            path = p;
            tmpPathCallback = callback;
            preProcessPath?.Invoke(p);
            AstarPath.StartPath(p);
            return p;
        }

        private void OnPathComplete(Path p)
        {
            if (p != path) return;
            if (!p.error)
            {
                foreach (IPathModifier m in modifiers) m.Apply(p);
                postProcessPath?.Invoke(p);
            }
            OnPathDelegate cb = tmpPathCallback;
            tmpPathCallback = null;
            cb?.Invoke(p);
            pathCallback?.Invoke(p);
        }
    }

    public interface IPathModifier
    {
        int Order { get; }
        void Apply(Path path);
    }

    /// <summary>A modifier component that registers itself with the Seeker on its object.</summary>
    public abstract class MonoModifier : MonoBehaviour, IPathModifier
    {
        [NonSerialized]
        public Seeker seeker;

        public abstract int Order { get; }

        protected virtual void OnEnable()
        {
            if (seeker == null) seeker = GetComponent<Seeker>();
            if (seeker != null) seeker.RegisterModifier(this);
        }

        protected virtual void OnDisable()
        {
            if (seeker != null) seeker.DeregisterModifier(this);
        }

        public abstract void Apply(Path path);
    }

    /// <summary>Rounds corners: inserts points at radius distance before and after each inner corner.</summary>
    public class RadiusModifier : MonoModifier
    {
        public float radius = 1f;
        /// <summary>
        /// Detail is never read here, so each corner gets only the two points placed below, where
        /// the library's RadiusModifier adds arc points whose number depends on detail.
        /// </summary>
        public float detail = 10f;
        public override int Order => 41;

        public override void Apply(Path p)
        {
            List<Vector3> vs = p.vectorPath;
            if (vs == null || vs.Count < 3 || radius <= 0f) return;
            var result = new List<Vector3> { vs[0] };
            for (int i = 1; i < vs.Count - 1; i++)
            {
                Vector3 inDir = vs[i] - vs[i - 1];
                Vector3 outDir = vs[i + 1] - vs[i];
                float r = Mathf.Min(radius, inDir.magnitude * 0.5f, outDir.magnitude * 0.5f);
                result.Add(vs[i] - inDir.normalized * r);
                result.Add(vs[i] + outDir.normalized * r);
            }
            result.Add(vs[vs.Count - 1]);
            p.vectorPath = result;
        }
    }

    /// <summary>Straight paths are already funnelled; removes repeated points.</summary>
    public class FunnelModifier : MonoModifier
    {
        public bool unwrap = true;
        public bool splitAtEveryPortal;
        public override int Order => 10;

        /// <summary>
        /// Unwrap and splitAtEveryPortal are ignored, and no funnel algorithm runs: this stub only
        /// drops consecutive duplicate points, where the library's FunnelModifier straightens the
        /// path through the portals of the nodes it crosses.
        /// </summary>
        public override void Apply(Path p)
        {
            List<Vector3> vs = p.vectorPath;
            for (int i = vs.Count - 1; i > 0; i--)
            {
                if (vs[i] == vs[i - 1]) vs.RemoveAt(i);
            }
        }
    }
}
