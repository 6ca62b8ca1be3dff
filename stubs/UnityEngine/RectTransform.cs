// Stand-in for Unity's UI transform and canvas types: RectTransform, RectTransformUtility, Canvas, CanvasGroup, CanvasRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Transform with a rectangle. The rect is computed from the parent's rect, the anchors, sizeDelta
    /// and pivot; anchoredPosition is kept in localPosition (offset from the anchor reference point).
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public delegate void ReapplyDrivenProperties(RectTransform driven);
        public static event ReapplyDrivenProperties reapplyDrivenProperties;

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        RectTransform parentRect { get { return parent as RectTransform; } }

        Vector2 ParentSize()
        {
            var p = parentRect;
            // With no RectTransform parent, the parent size counts as zero, so rect is just
            // sizeDelta. Unity instead sizes a screen-space root canvas to the screen itself.
            if (p == null) return new Vector2(0f, 0f);
            Rect r = p.rect;
            return new Vector2(r.width, r.height);
        }

        /// <summary>Local position of the point the anchors put the pivot at when anchoredPosition is zero.</summary>
        Vector2 AnchorReference()
        {
            var p = parentRect;
            if (p == null) return new Vector2(0f, 0f);
            Rect r = p.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; Vector2 a = AnchorReference(); return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { Vector3 lp = localPosition; Vector2 a = AnchorReference(); localPosition = new Vector3(a.x + value.x, a.y + value.y, lp.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 ap = anchoredPosition; return new Vector3(ap.x, ap.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); Vector3 lp = localPosition; localPosition = new Vector3(lp.x, lp.y, value.z); }
        }

        // Anchors and pivot keep anchoredPosition, as in Unity (localPosition moves).
        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { Vector2 ap = anchoredPosition; m_Pivot = value; anchoredPosition = ap; } }

        public Vector2 offsetMin
        {
            get { Vector2 ap = anchoredPosition; return new Vector2(ap.x - m_SizeDelta.x * m_Pivot.x, ap.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 cur = offsetMin;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                Vector2 ap = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - dx, m_SizeDelta.y - dy);
                anchoredPosition = new Vector2(ap.x + dx * (1f - m_Pivot.x), ap.y + dy * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { Vector2 ap = anchoredPosition; return new Vector2(ap.x + m_SizeDelta.x * (1f - m_Pivot.x), ap.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                Vector2 cur = offsetMax;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                Vector2 ap = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + dx, m_SizeDelta.y + dy);
                anchoredPosition = new Vector2(ap.x + dx * m_Pivot.x, ap.y + dy * m_Pivot.y);
            }
        }

        public Object drivenByObject { get; set; }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize();
            if (axis == Axis.Horizontal) m_SizeDelta = new Vector2(size - ps.x * (m_AnchorMax.x - m_AnchorMin.x), m_SizeDelta.y);
            else m_SizeDelta = new Vector2(m_SizeDelta.x, size - ps.y * (m_AnchorMax.y - m_AnchorMin.y));
        }

        /// <summary>Anchors to one parent edge and places the rect inset from it with the given size.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 ap = anchoredPosition;
            if (vertical)
            {
                m_AnchorMin = new Vector2(m_AnchorMin.x, anchor);
                m_AnchorMax = new Vector2(m_AnchorMax.x, anchor);
                m_SizeDelta = new Vector2(m_SizeDelta.x, size);
                ap.y = end ? -inset - size * (1f - m_Pivot.y) : inset + size * m_Pivot.y;
            }
            else
            {
                m_AnchorMin = new Vector2(anchor, m_AnchorMin.y);
                m_AnchorMax = new Vector2(anchor, m_AnchorMax.y);
                m_SizeDelta = new Vector2(size, m_SizeDelta.y);
                ap.x = end ? -inset - size * (1f - m_Pivot.x) : inset + size * m_Pivot.x;
            }
            anchoredPosition = ap;
        }

        /// <summary>
        /// This is empty in the stub, and nothing is cached to refresh because rect and the anchor
        /// point are derived again on each read. Unity recomputes its stored rect data here.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }

    /// <summary>Screen, world and rectangle conversions for UI.</summary>
    public static class RectTransformUtility
    {
        /// <summary>With no camera (overlay canvas) the screen point is taken as a world point on the rect's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, 0f);
            if (rect == null) return false;
            Vector3 normal = rect.rotation * new Vector3(0f, 0f, -1f);
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 origin = rect.position;
            float denom = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(normal, origin - ray.origin) / denom;
            if (t < 0f) return false;
            worldPoint = ray.origin + ray.direction * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
            Vector3 pos = new Vector3(screenPos.x, screenPos.y, 0f);
            pos.z -= 100f;
            return new Ray(pos, new Vector3(0f, 0f, 1f));
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        /// <summary>
        /// The point comes back unchanged. Unity snaps it to whole screen pixels when the canvas is
        /// pixel perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
        /// <summary>
        /// The local rect comes back unchanged and the canvas is ignored. Unity snaps the rect to
        /// pixels on pixel-perfect canvases.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }

        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            // Only the pivot is flipped here, and keepPositioning and recursive are ignored. Unity
            // also mirrors anchoredPosition and the anchors when keepPositioning is false, and
            // flips every child RectTransform when recursive is true. Any axis other than 0 is
            // taken as the vertical one.
            Vector2 p = rect.pivot;
            if (axis == 0) p.x = 1f - p.x; else p.y = 1f - p.y;
            rect.pivot = p;
        }
    }

    /// <summary>Left/right/top/bottom offsets (layout padding).</summary>
    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - bottom, rect.width + horizontal, rect.height + vertical); }
        public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + bottom, rect.width - horizontal, rect.height - vertical); }
        public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom); }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas { get { return transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Transform t = transform != null ? transform.parent : null;
                while (t != null) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; t = t.parent; }
                return root;
            }
        }
        /// <summary>
        /// This is just sortingOrder here. Unity's renderOrder is the position the canvas is drawn
        /// at among all canvases, which sortingOrder alone does not give.
        /// </summary>
        public int renderOrder { get { return sortingOrder; } }
        public Rect pixelRect
        {
            get
            {
                var rt = transform as RectTransform;
                if (rt == null) return new Rect(0f, 0f, Screen.width, Screen.height);
                Rect r = rt.rect;
                return new Rect(0f, 0f, r.width * scaleFactor, r.height * scaleFactor);
            }
        }

        /// <summary>Runs the will-render callbacks (layout and graphic rebuilds hook here in Unity).</summary>
        public static void ForceUpdateCanvases()
        {
            if (preWillRenderCanvases != null) preWillRenderCanvases();
            if (willRenderCanvases != null) willRenderCanvases();
        }

        /// <summary>
        /// Both material getters return null in this stub, whereas Unity returns its built-in UI
        /// materials.
        /// </summary>
        public static Material GetDefaultCanvasMaterial() { return null; }
        public static Material GetETC1SupportedCanvasMaterial() { return null; }
    }

    /// <summary>Alpha, interactability and raycast blocking for a group of UI elements.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    /// <summary>Holds what a Graphic draws with: colour, alpha, material and texture.</summary>
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = new Color(1f, 1f, 1f, 1f);
        Material m_Material;
        Texture m_Texture;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        /// <summary>
        /// This is always false here. Unity reports true when the renderer's transform has moved
        /// since the last canvas update.
        /// </summary>
        public bool hasMoved { get { return false; } }
        public int absoluteDepth { get; internal set; }
        public int materialCount { get; set; }
        public bool hasPopInstruction { get; set; }
        public int popMaterialCount { get; set; }
        public bool hasRectClipping { get; private set; }
        public Rect clipRect { get; private set; }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color = new Color(m_Color.r, m_Color.g, m_Color.b, alpha); }
        public float GetAlpha() { return m_Color.a; }
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            foreach (var g in GetComponentsInParent<CanvasGroup>())
            {
                a *= g.alpha;
                if (g.ignoreParentGroups) break;
            }
            return a;
        }
        /// <summary>
        /// The index is ignored and one material slot is shared, so materialCount has no effect on
        /// what GetMaterial returns. Unity keeps a separate material for each index.
        /// </summary>
        public void SetMaterial(Material material, int index) { m_Material = material; }
        public void SetMaterial(Material material, Texture texture) { m_Material = material; m_Texture = texture; }
        public Material GetMaterial() { return m_Material; }
        public Material GetMaterial(int index) { return m_Material; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        public Texture GetTexture() { return m_Texture; }
        public void EnableRectClipping(Rect rect) { hasRectClipping = true; clipRect = rect; }
        public void DisableRectClipping() { hasRectClipping = false; }
        public void Clear() { }
    }
}
