// Stand-in for uGUI's drawable elements: Graphic, MaskableGraphic, Image, RawImage, Text, masks, shadows, GraphicRaycaster, CanvasScaler.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(Mesh mesh); }

    /// <summary>Base of every UI element that draws: colour, material, raycast target, dirty flags.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        /// <summary>
        /// s_DefaultUI is never assigned in this stub, so defaultGraphicMaterial, and material when
        /// m_Material is unset, give null. Unity returns the built-in default canvas material
        /// instead.
        /// </summary>
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial { get { return s_DefaultUI; } }

        protected Material m_Material;
        [SerializeField] Color m_Color = new Color(1f, 1f, 1f, 1f);
        [SerializeField] bool m_RaycastTarget = true;
        CanvasRenderer m_CanvasRenderer;

        /// <summary>How many times the element was marked dirty (layout, vertices, material).</summary>
        public int layoutDirtyCount { get; private set; }
        public int verticesDirtyCount { get; private set; }
        public int materialDirtyCount { get; private set; }

        public virtual Color color { get { return m_Color; } set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public Vector4 raycastPadding { get; set; }
        public bool useLegacyMeshGeneration { get; set; }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }

        public int depth { get { return canvasRenderer != null ? canvasRenderer.absoluteDepth : -1; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (ReferenceEquals(m_CanvasRenderer, null))
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (ReferenceEquals(m_CanvasRenderer, null) && gameObject != null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        /// <summary>
        /// The dirty methods here only raise counters. Unity queues the element with
        /// CanvasUpdateRegistry for a rebuild and invokes the registered dirty callbacks, so in
        /// this stub nothing is rebuilt.
        /// </summary>
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { layoutDirtyCount++; }
        public virtual void SetVerticesDirty() { verticesDirtyCount++; }
        public virtual void SetMaterialDirty() { materialDirtyCount++; }
        public virtual void SetRaycastDirty() { }

        /// <summary>
        /// Empty in this stub: unlike Unity, no mesh or material is generated or sent to the
        /// CanvasRenderer.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }
        public virtual void OnCullingChanged() { }
        public void SetClipRectDirty() { }

        /// <summary>True when the screen point falls inside this element's rect.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Only the rect test runs here. Unlike Unity, raycastPadding is ignored, and no
            // ICanvasRaycastFilter on this or parent objects (a Mask, a RectMask2D or an Image
            // alpha threshold) is asked.
            if (!isActiveAndEnabled) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        /// <summary>
        /// The point comes back unchanged. Unity snaps it to whole pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
        public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }

        // Unity tweens the CanvasRenderer colour; here the target value is applied at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cr = canvasRenderer;
            if (cr == null || (!useRGB && !useAlpha)) return;
            Color cur = cr.GetColor();
            Color next = new Color(useRGB ? targetColor.r : cur.r, useRGB ? targetColor.g : cur.g, useRGB ? targetColor.b : cur.b, useAlpha ? targetColor.a : cur.a);
            cr.SetColor(next);
        }

        /// <summary>
        /// As with CrossFadeColor, the alpha is set at once and both duration and ignoreTimeScale
        /// are ignored, where Unity tweens it.
        /// </summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var cr = canvasRenderer;
            if (cr != null) cr.SetAlpha(alpha);
        }

        /// <summary>
        /// These register calls store nothing, so unlike Unity no callback is ever invoked.
        /// </summary>
        public void RegisterDirtyLayoutCallback(UnityAction action) { }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { }
        public void RegisterDirtyVerticesCallback(UnityAction action) { }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { }
        public void RegisterDirtyMaterialCallback(UnityAction action) { }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { }

        protected override void OnEnable() { SetAllDirty(); }
    }

    public abstract class MaskableGraphic : Graphic, IMaskable, IClippable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }

        public CullStateChangedEvent onCullStateChanged = new CullStateChangedEvent();
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }

        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void Cull(Rect clipRect, bool validRect)
        {
            bool cull = !validRect || !clipRect.Overlaps(rectTransform != null ? rectTransform.rect : new Rect(), true);
            if (canvasRenderer != null && canvasRenderer.cull != cull) { canvasRenderer.cull = cull; onCullStateChanged.Invoke(cull); }
        }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { if (canvasRenderer == null) return; if (validRect) canvasRenderer.EnableRectClipping(clipRect); else canvasRenderer.DisableRectClipping(); }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
    }

    /// <summary>Draws a sprite; filled images keep fillAmount in 0..1.</summary>
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }
        public enum Origin90 { BottomLeft = 0, TopLeft = 1, TopRight = 2, BottomRight = 3 }
        public enum Origin180 { Bottom = 0, Left = 1, Top = 2, Right = 3 }
        public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get; set; } = Type.Simple;
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get { return m_FillAmount; } set { float v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public bool useSpriteMesh { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        /// <summary>
        /// Always false in this stub; Unity reports whether the active sprite has a non-zero
        /// border.
        /// </summary>
        public bool hasBorder { get { return false; } }
        public float pixelsPerUnit
        {
            get
            {
                float spritePPU = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                float refPPU = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePPU / refPPU;
            }
        }

        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        /// <summary>Sizes the rect to the sprite's pixel size (divided by pixelsPerUnit).</summary>
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            var rt = rectTransform;
            if (s == null || rt == null) return;
            float ppu = pixelsPerUnit;
            Rect r = s.rect;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(r.width / ppu, r.height / ppu);
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    /// <summary>Draws a texture region given by uvRect.</summary>
    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture { get { return m_Texture; } }

        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (m_Texture == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(m_Texture.width * m_UVRect.width, m_Texture.height * m_UVRect.height);
        }
    }

    /// <summary>Legacy UI text; preferred size is estimated from character count and font size.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { string v = value ?? string.Empty; if (m_Text == v) return; m_Text = v; SetVerticesDirty(); SetLayoutDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public bool alignByGeometry { get; set; }
        public float lineSpacing { get; set; } = 1f;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth
        {
            get
            {
                float best = 0f;
                // This is an estimate, where Unity measures the glyphs of the font. For
                // "Hello\nHi" at fontSize 14, the width is 5 × 14 × 0.5 = 35 and the height is 2 ×
                // 14 × 1.15 = 32.2.
                foreach (var line in (m_Text ?? "").Split('\n')) best = Mathf.Max(best, line.Length * m_FontSize * 0.5f);
                return best;
            }
        }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return (m_Text ?? "").Split('\n').Length * m_FontSize * 1.15f * lineSpacing; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
    }

    /// <summary>Clips children to this element's Graphic.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
        /// <summary>
        /// Returns the material unchanged, where Unity's Mask returns a stencil material, so no
        /// masking happens in this stub.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    /// <summary>Rectangular clipping of children to this rect (minus padding).</summary>
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public Vector2Int softness { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Rect canvasRect
        {
            get
            {
                var rt = rectTransform;
                if (rt == null) return new Rect();
                Rect r = rt.rect;
                Vector4 p = padding;
                return new Rect(r.x + p.x, r.y + p.y, r.width - p.x - p.z, r.height - p.y - p.w);
            }
        }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
        /// <summary>
        /// Clippables are not tracked and PerformClipping does nothing, so unlike Unity no child is
        /// clipped or culled by this rect.
        /// </summary>
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
        public virtual void PerformClipping() { }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        /// <summary>
        /// Empty, so Shadow, Outline and PositionAsUV1 add nothing to the mesh, unlike Unity's
        /// versions.
        /// </summary>
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect
    {
        Vector2 m_EffectDistance = new Vector2(1f, -1f);
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set { m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f)); }
        }
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { }

    /// <summary>Finds the raycast-target Graphics under its Canvas that contain the pointer position.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;
        public LayerMask blockingMask { get; set; }

        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override int sortOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; } }
        public override int renderOrderPriority { get { var c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.renderOrder : base.renderOrderPriority; } }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            Camera cam = eventCamera;
            // Unlike Unity, blockingObjects, blockingMask and ignoreReversedGraphics are never
            // read. Hits are ordered by reversed hierarchy order rather than by each graphic's
            // canvas depth.
            var graphics = GetComponentsInChildren<Graphic>();
            var hits = new List<Graphic>();
            foreach (var g in graphics)
            {
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled || g.canvasRenderer == null || g.canvasRenderer.cull) continue;
                if (!BlockedByGroups(g) && g.Raycast(eventData.position, cam)) hits.Add(g);
            }
            // Later siblings draw on top, so they come first.
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                var g = hits[i];
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = 0f,
                    screenPosition = eventData.position,
                    displayIndex = 0,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder,
                    worldPosition = g.transform.position,
                    worldNormal = g.transform.rotation * new Vector3(0f, 0f, -1f)
                });
            }
        }

        static bool BlockedByGroups(Graphic g)
        {
            foreach (var group in g.GetComponentsInParent<CanvasGroup>())
            {
                if (!group.blocksRaycasts) return true;
                if (group.ignoreParentGroups) break;
            }
            return false;
        }
    }

    /// <summary>Computes the canvas scale factor from the screen size and the chosen mode.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        /// <summary>The scale the canvas gets for the given screen size.</summary>
        public float ComputeScaleFactor(float screenWidth, float screenHeight)
        {
            if (uiScaleMode == ScaleMode.ConstantPixelSize || referenceResolution.x <= 0f || referenceResolution.y <= 0f) return scaleFactor;
            // Returns 1 in this stub, while Unity derives the factor from the screen DPI (or
            // fallbackScreenDPI), physicalUnit and defaultSpriteDPI.
            if (uiScaleMode == ScaleMode.ConstantPhysicalSize) return 1f;
            float w = screenWidth / referenceResolution.x, h = screenHeight / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default:
                    float logW = Mathf.Log(w, 2f), logH = Mathf.Log(h, 2f);
                    return Mathf.Pow(2f, Mathf.Lerp(logW, logH, matchWidthOrHeight));
            }
        }

        protected virtual void Handle()
        {
            var c = GetComponent<Canvas>();
            // This runs on any Canvas and sets only scaleFactor. Unity skips non-root canvases,
            // handles world-space canvases through dynamicPixelsPerUnit and also sets
            // referencePixelsPerUnit.
            if (c != null) c.scaleFactor = ComputeScaleFactor(Screen.width, Screen.height);
        }

        protected override void OnEnable() { Handle(); }
        protected virtual void Update() { Handle(); }
    }
}
