// Stand-in for uGUI's auto layout: layout interfaces, LayoutElement, layout groups, fitters, LayoutRebuilder, LayoutUtility.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    /// <summary>Overrides the min/preferred/flexible sizes a layout group sees (-1 means not set).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        /// <summary>
        /// Setting these properties only stores the value in this stub. In Unity each setter also
        /// marks the layout dirty, so the parent group rebuilds.
        /// </summary>
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    /// <summary>Reads layout sizes from the ILayoutElement components of a rect (highest priority wins).</summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0f); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f)); }
        public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0f); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0f); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f)); }
        public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0f); }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            ILayoutElement dummy;
            return GetLayoutProperty(rect, property, defaultValue, out dummy);
        }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0f;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var c in rect.GetComponents<Component>())
            {
                var e = c as ILayoutElement;
                if (e == null) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0f) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; source = e; }
                else if (prop > min) { min = prop; source = e; }
            }
            return min;
        }
    }

    /// <summary>Base of the layout groups: padding and the list of laid-out children.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }

        protected RectTransform rectTransform { get { return transform as RectTransform; } }

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                var t = transform;
                if (t == null) return list;
                for (int i = 0; i < t.childCount; i++)
                {
                    var rt = t.GetChild(i) as RectTransform;
                    if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                    var ignorer = rt.GetComponent<ILayoutIgnorer>();
                    if (ignorer != null && ignorer.ignoreLayout) continue;
                    list.Add(rt);
                }
                return list;
            }
        }

        float[] m_Min = new float[2], m_Preferred = new float[2], m_Flexible = new float[2];

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        /// <summary>
        /// In this stub, reading any size recalculates the group's input first. In Unity these
        /// getters only return the totals stored by the last CalculateLayoutInput call.
        /// </summary>
        public virtual float minWidth { get { CalculateLayoutInputHorizontal(); return m_Min[0]; } }
        public virtual float preferredWidth { get { CalculateLayoutInputHorizontal(); return m_Preferred[0]; } }
        public virtual float flexibleWidth { get { CalculateLayoutInputHorizontal(); return m_Flexible[0]; } }
        public virtual float minHeight { get { CalculateLayoutInputVertical(); return m_Min[1]; } }
        public virtual float preferredHeight { get { CalculateLayoutInputVertical(); return m_Preferred[1]; } }
        public virtual float flexibleHeight { get { CalculateLayoutInputVertical(); return m_Flexible[1]; } }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_Min[axis] = totalMin; m_Preferred[axis] = totalPreferred; m_Flexible[axis] = totalFlexible;
        }

        /// <summary>Anchors the child to the parent's top-left and places it at pos with the given size along axis.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            Vector2 sd = rect.sizeDelta;
            if (axis == 0) sd.x = size; else sd.y = size;
            rect.sizeDelta = sd;
            Vector2 ap = rect.anchoredPosition;
            if (axis == 0) ap.x = pos + size * rect.pivot.x; else ap.y = -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = ap;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            Vector2 sd = rect.sizeDelta;
            SetChildAlongAxis(rect, axis, pos, axis == 0 ? sd.x : sd.y);
        }

        protected float GetTotalMinSize(int axis) { return m_Min[axis]; }
        protected float GetTotalPreferredSize(int axis) { return m_Preferred[axis]; }
        protected float GetTotalFlexibleSize(int axis) { return m_Flexible[axis]; }
        /// <summary>
        /// This stub leaves the body empty, so nothing is queued. In Unity, SetDirty marks the
        /// group for a layout rebuild.
        /// </summary>
        protected void SetDirty() { }
    }

    /// <summary>Lays children out in a row or column, sized by their preferred sizes.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }

        float ChildSize(RectTransform child, int axis, bool control, out float min, out float flexible)
        {
            if (control)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
                return LayoutUtility.GetPreferredSize(child, axis);
            }
            Vector2 sd = child.sizeDelta;
            min = axis == 0 ? sd.x : sd.y;
            flexible = 0f;
            return min;
        }

        /// <summary>
        /// This stub has no childAlignment, and it stores childScaleWidth and childScaleHeight
        /// without ever reading them. Unity scales child sizes by those flags and offsets the
        /// children by the alignment.
        /// </summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            float totalMin = combinedPadding, totalPreferred = combinedPadding, totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            var children = rectChildren;
            foreach (var child in children)
            {
                float min, flexible;
                float preferred = ChildSize(child, axis, control, out min, out flexible);
                if (expand) flexible = Mathf.Max(flexible, 1f);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && children.Count > 0) { totalMin -= spacing; totalPreferred -= spacing; }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            var rt = rectTransform;
            if (rt == null) return;
            float size = axis == 0 ? rt.rect.width : rt.rect.height;
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            bool expand = axis == 0 ? childForceExpandWidth : childForceExpandHeight;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            var children = rectChildren;
            if (reverseArrangement) children.Reverse();
            float startPad = axis == 0 ? padding.left : padding.top;
            if (alongOtherAxis)
            {
                float inner = size - (axis == 0 ? padding.horizontal : padding.vertical);
                foreach (var child in children)
                {
                    float min, flexible;
                    float preferred = ChildSize(child, axis, control, out min, out flexible);
                    float childSize = Mathf.Max(min, Mathf.Min(inner, preferred));
                    if (expand || flexible > 0f) childSize = Mathf.Max(childSize, inner);
                    if (control) SetChildAlongAxis(child, axis, startPad, childSize); else SetChildAlongAxis(child, axis, startPad);
                }
                return;
            }
            CalcAlongAxis(axis, isVertical);
            float pos = startPad;
            // When the rect is smaller than the total preferred size, children keep their
            // preferred size in this stub and overflow. Unity shrinks them toward their minimum
            // sizes instead.
            float surplus = size - GetTotalPreferredSize(axis);
            float totalFlexible = GetTotalFlexibleSize(axis);
            foreach (var child in children)
            {
                float min, flexible;
                float preferred = ChildSize(child, axis, control, out min, out flexible);
                if (expand) flexible = Mathf.Max(flexible, 1f);
                float childSize = preferred;
                if (surplus > 0f && totalFlexible > 0f) childSize += surplus * flexible / totalFlexible;
                if (control) SetChildAlongAxis(child, axis, pos, childSize); else SetChildAlongAxis(child, axis, pos);
                pos += childSize + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, false); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal() { CalcAlongAxis(0, true); }
        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    /// <summary>Lays children out in a grid of equal cells.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        int m_ConstraintCount = 2;
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

        int Columns(int count)
        {
            if (constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
            if (constraint == Constraint.FixedRowCount) return Mathf.CeilToInt(count / (float)m_ConstraintCount - 0.001f);
            var rt = rectTransform;
            float width = rt != null ? rt.rect.width : 0f;
            return Math.Max(1, Mathf.FloorToInt((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            int count = rectChildren.Count;
            // Min width equals preferred width in this stub. For the Flexible constraint, Unity
            // gives the minimum as one column and uses the square root of the child count only for
            // the preferred width.
            int cols = constraint == Constraint.Flexible ? Mathf.CeilToInt(Mathf.Sqrt(count)) : Math.Max(1, Columns(count));
            float w = padding.horizontal + (cellSize.x + spacing.x) * cols - spacing.x;
            SetLayoutInputForAxis(w, w, -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int count = rectChildren.Count;
            int cols = Math.Max(1, Columns(count));
            int rows = Mathf.CeilToInt(count / (float)cols);
            float h = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
            SetLayoutInputForAxis(h, h, -1f, 1);
        }

        public override void SetLayoutHorizontal() { SetCells(0); }
        public override void SetLayoutVertical() { SetCells(1); }

        /// <summary>
        /// Cells start at the left and top padding in this stub. Unity's grid also shifts the whole
        /// block by childAlignment, which this stub lacks.
        /// </summary>
        void SetCells(int axis)
        {
            var children = rectChildren;
            int cols = Math.Max(1, Columns(children.Count));
            int rows = Math.Max(1, Mathf.CeilToInt(children.Count / (float)cols));
            for (int i = 0; i < children.Count; i++)
            {
                int x, y;
                if (startAxis == Axis.Horizontal) { x = i % cols; y = i / cols; }
                else { y = i % rows; x = i / rows; }
                if (((int)startCorner % 2) == 1) x = cols - 1 - x;
                if (((int)startCorner / 2) == 1) y = rows - 1 - y;
                if (axis == 0) SetChildAlongAxis(children[i], 0, padding.left + (cellSize.x + spacing.x) * x, cellSize.x);
                else SetChildAlongAxis(children[i], 1, padding.top + (cellSize.y + spacing.y) * y, cellSize.y);
            }
        }
    }

    /// <summary>Resizes its own rect to the min or preferred size of its layout elements.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; } = FitMode.Unconstrained;
        public FitMode verticalFit { get; set; } = FitMode.Unconstrained;

        void HandleSelfFittingAlongAxis(int axis)
        {
            var rt = transform as RectTransform;
            FitMode fit = axis == 0 ? horizontalFit : verticalFit;
            if (rt == null || fit == FitMode.Unconstrained) return;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        public virtual void SetLayoutHorizontal() { HandleSelfFittingAlongAxis(0); }
        public virtual void SetLayoutVertical() { HandleSelfFittingAlongAxis(1); }
    }

    /// <summary>Keeps the rect at aspectRatio (width / height) in the chosen mode.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; } = AspectMode.None;
        public float aspectRatio { get; set; } = 1f;

        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        /// <summary>Applies the aspect mode to the rect now.</summary>
        public void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (rt == null || aspectRatio <= 0f) return;
            Rect r = rt.rect;
            switch (aspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.width / aspectRatio); break;
                case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * aspectRatio); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rt.parent as RectTransform;
                    if (parent == null) break;
                    Vector2 ps = new Vector2(parent.rect.width, parent.rect.height);
                    Vector2 size = ps;
                    bool fitWidth = (ps.y * aspectRatio < ps.x) ^ (aspectMode == AspectMode.FitInParent);
                    if (fitWidth) size.y = ps.x / aspectRatio; else size.x = ps.y * aspectRatio;
                    rt.anchorMin = new Vector2(0f, 0f);
                    rt.anchorMax = new Vector2(1f, 1f);
                    rt.anchoredPosition = new Vector2(0f, 0f);
                    rt.sizeDelta = new Vector2(size.x - ps.x, size.y - ps.y);
                    break;
            }
        }

        /// <summary>
        /// Only OnEnable applies the ratio in this stub. Unity also reapplies it when the rect's
        /// size or the fitter's properties change.
        /// </summary>
        protected override void OnEnable() { UpdateRect(); }
    }

    /// <summary>Runs the layout controllers of a rect and its children, top down (horizontal, then vertical).</summary>
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // This stub runs no CalculateLayoutInput pass before the set pass. Unity computes
            // sizes bottom up before placing children top down. Layout groups here still recompute
            // on read, but other layout elements are never asked to recalculate.
            PerformLayout(layoutRoot, 0);
            PerformLayout(layoutRoot, 1);
        }

        static void PerformLayout(RectTransform rect, int axis)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = new List<ILayoutController>();
            foreach (var c in rect.GetComponents<Component>())
            {
                if (c is ILayoutController lc && (!(c is Behaviour b) || b.isActiveAndEnabled)) controllers.Add(lc);
            }
            // Self controllers (fitters) first, then groups that place the children.
            foreach (var lc in controllers) if (lc is ILayoutSelfController) { if (axis == 0) lc.SetLayoutHorizontal(); else lc.SetLayoutVertical(); }
            foreach (var lc in controllers) if (!(lc is ILayoutSelfController)) { if (axis == 0) lc.SetLayoutHorizontal(); else lc.SetLayoutVertical(); }
            for (int i = 0; i < rect.childCount; i++) PerformLayout(rect.GetChild(i) as RectTransform, axis);
        }

        /// <summary>Unity defers the rebuild to the end of the frame; here nothing is queued (use ForceRebuildLayoutImmediate).</summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
