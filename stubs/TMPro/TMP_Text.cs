// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI, TextMeshPro, text info, fonts and the alignment/overflow/style enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }

    public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4, Justified = 8, Flush = 16, Geometry = 32 }
    public enum VerticalAlignmentOptions { Top = 256, Middle = 512, Bottom = 1024, Baseline = 2048, Geometry = 4096, Capline = 8192 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 }
    public enum TextRenderFlags { DontRender = 0, Render = 255 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int instanceID { get { return GetInstanceID(); } }
        public int hashCode { get; set; }
        public Material material { get; set; }
        public int materialHashCode { get; set; }
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();
        public TMP_SpriteAsset spriteAsset { get; set; }
        public float boldSpacing { get; set; } = 7f;
        public float italicStyle { get; set; } = 35f;
        /// <summary>
        /// Always true here, whatever the font holds; TMP looks the character up in the font
        /// asset's character table, so missing-glyph checks never fail in this stub.
        /// </summary>
        public bool HasCharacter(char character) { return true; }
        public bool HasCharacters(string text) { return true; }
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet { get; set; }
        public List<TMP_SpriteAsset> fallbackSpriteAssets { get; set; } = new List<TMP_SpriteAsset>();
    }

    public class TMP_StyleSheet : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int pageNumber;
        public bool isVisible;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float width;
    }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
    }

    /// <summary>Result of the last layout: counts of characters, words, lines and pages.</summary>
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int spriteCount;
        public int spaceCount;
        public int wordCount;
        public int linkCount;
        public int lineCount;
        public int pageCount;
        public int materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[0];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
        public void Clear() { characterCount = spriteCount = spaceCount = wordCount = linkCount = lineCount = pageCount = 0; }
    }

    /// <summary>
    /// Base of the TextMeshPro components. Layout is estimated: a glyph is fontSize * 0.5 wide (plus
    /// characterSpacing) and a line is fontSize * 1.2 high; rich-text tags are stripped when richText is on.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        public const float GlyphWidthFactor = 0.5f;
        public const float LineHeightFactor = 1.2f;

        protected string m_text = string.Empty;
        float m_FontSize = 36f;
        int m_MaxVisibleCharacters = 99999;
        int m_MaxVisibleWords = 99999;
        int m_MaxVisibleLines = 99999;
        int m_PageToDisplay = 1;
        TMP_TextInfo m_TextInfo;

        public virtual string text
        {
            get { return m_text; }
            set { string v = value ?? string.Empty; if (m_text == v) return; m_text = v; havePropertiesChanged = true; SetVerticesDirty(); SetLayoutDirty(); }
        }

        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
        public virtual Material[] fontSharedMaterials { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public TMP_StyleSheet styleSheet { get; set; }
        public bool isRightToLeftText { get; set; }
        public bool isVolumetricText { get; set; }

        public float fontSize { get { return m_FontSize; } set { m_FontSize = value; havePropertiesChanged = true; SetLayoutDirty(); } }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        /// <summary>
        /// Stored only: layout always uses fontSize, while TMP picks a size between fontSizeMin and
        /// fontSizeMax to fit the rect when this is on.
        /// </summary>
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;
        public bool isUsingBold { get { return (fontStyle & FontStyles.Bold) != 0; } }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get { return (HorizontalAlignmentOptions)((int)alignment & 0xFF); }
            set { alignment = (TextAlignmentOptions)(((int)alignment & 0xFF00) | (int)value); }
        }
        public VerticalAlignmentOptions verticalAlignment
        {
            get { return (VerticalAlignmentOptions)((int)alignment & 0xFF00); }
            set { alignment = (TextAlignmentOptions)(((int)alignment & 0xFF) | (int)value); }
        }

        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool enableVertexGradient { get; set; }
        public bool overrideColorTags { get; set; }
        public bool tintAllSprites { get; set; }

        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float lineSpacingAdjustment { get; set; }
        public float paragraphSpacing { get; set; }
        public float characterWidthAdjustment { get; set; }
        public Vector4 margin { get; set; }

        public bool enableWordWrapping { get; set; } = true;
        public TextWrappingModes textWrappingMode { get { return enableWordWrapping ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; } set { enableWordWrapping = value == TextWrappingModes.Normal || value == TextWrappingModes.PreserveWhitespace; } }
        public float wordWrappingRatios { get; set; } = 0.4f;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool isTextTruncated { get; private set; }
        public bool enableKerning { get; set; } = true;
        public bool extraPadding { get; set; }
        public bool richText { get; set; } = true;
        public bool parseCtrlCharacters { get; set; } = true;
        public bool isOverlay { get; set; }
        public bool isOrthographic { get; set; } = true;
        public bool enableCulling { get; set; }
        public bool ignoreVisibility { get; set; }
        public bool useMaxVisibleDescender { get; set; } = true;
        public TextureMappingOptions horizontalMapping { get; set; }
        public TextureMappingOptions verticalMapping { get; set; }
        public TextRenderFlags renderMode { get; set; } = TextRenderFlags.Render;
        public bool havePropertiesChanged { get; set; }
        public TMP_Text linkedTextComponent { get; set; }
        public bool isLinkedTextComponent { get; set; }

        public int maxVisibleCharacters { get { return m_MaxVisibleCharacters; } set { m_MaxVisibleCharacters = value; havePropertiesChanged = true; } }
        public int maxVisibleWords { get { return m_MaxVisibleWords; } set { m_MaxVisibleWords = value; havePropertiesChanged = true; } }
        public int maxVisibleLines { get { return m_MaxVisibleLines; } set { m_MaxVisibleLines = value; havePropertiesChanged = true; } }
        public int firstVisibleCharacter { get; set; }
        public int pageToDisplay { get { return m_PageToDisplay; } set { m_PageToDisplay = value; havePropertiesChanged = true; } }

        public TMP_TextInfo textInfo { get { if (m_TextInfo == null || havePropertiesChanged) ForceMeshUpdate(); return m_TextInfo; } }

        public bool isTextOverflowing
        {
            get
            {
                var rt = rectTransform;
                if (rt == null) return false;
                Vector2 pref = GetPreferredValues(m_text, rt.rect.width, float.PositiveInfinity);
                return pref.y > rt.rect.height + 0.01f;
            }
        }

        public virtual float preferredWidth { get { return GetPreferredValues().x; } }
        public virtual float preferredHeight { get { return GetPreferredValues().y; } }
        public virtual float renderedWidth { get { return GetRenderedValues().x; } }
        public virtual float renderedHeight { get { return GetRenderedValues().y; } }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>
        /// The box is centered on the origin and sized by the estimate; TMP measures the generated
        /// mesh, so there the center moves with alignment and margins.
        /// </summary>
        public Bounds bounds { get { Vector2 s = GetRenderedValues(); return new Bounds(new Vector3(0f, 0f, 0f), new Vector3(s.x, s.y, 0f)); } }
        public Bounds textBounds { get { return bounds; } }

        // ---- SetText ----

        public void SetText(string sourceText) { SetText(sourceText, true); }
        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
        public void SetText(string sourceText, float arg0) { text = FormatText(sourceText, arg0, 0f, 0f, 0f, 0f, 0f, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1) { text = FormatText(sourceText, arg0, arg1, 0f, 0f, 0f, 0f, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = FormatText(sourceText, arg0, arg1, arg2, 0f, 0f, 0f, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3) { text = FormatText(sourceText, arg0, arg1, arg2, arg3, 0f, 0f, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4) { text = FormatText(sourceText, arg0, arg1, arg2, arg3, arg4, 0f, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5) { text = FormatText(sourceText, arg0, arg1, arg2, arg3, arg4, arg5, 0f, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6) { text = FormatText(sourceText, arg0, arg1, arg2, arg3, arg4, arg5, arg6, 0f); }
        public void SetText(string sourceText, float arg0, float arg1, float arg2, float arg3, float arg4, float arg5, float arg6, float arg7) { text = FormatText(sourceText, arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7); }
        public void SetText(StringBuilder sourceText) { text = sourceText != null ? sourceText.ToString() : string.Empty; }
        public void SetText(char[] sourceText) { text = sourceText != null ? new string(sourceText) : string.Empty; }
        public void SetText(char[] sourceText, int start, int length) { text = sourceText != null ? new string(sourceText, start, length) : string.Empty; }
        public void SetCharArray(char[] sourceText) { SetText(sourceText); }
        public void SetCharArray(char[] sourceText, int start, int length) { SetText(sourceText, start, length); }

        /// <summary>
        /// TMP's SetText formatting: {n} is replaced by argument n; {n:d} prints it with d decimals
        /// (rounded). Without a precision the number is printed in its shortest form.
        /// </summary>
        public static string FormatText(string source, params float[] args)
        {
            if (source == null) return string.Empty;
            var sb = new StringBuilder(source.Length + 16);
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '{')
                {
                    int close = source.IndexOf('}', i + 1);
                    if (close > i)
                    {
                        string inner = source.Substring(i + 1, close - i - 1);
                        string idxPart = inner, fmtPart = null;
                        int colon = inner.IndexOf(':');
                        if (colon >= 0) { idxPart = inner.Substring(0, colon); fmtPart = inner.Substring(colon + 1); }
                        int idx;
                        if (int.TryParse(idxPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out idx) && idx >= 0 && idx < args.Length)
                        {
                            float v = args[idx];
                            int decimals;
                            if (fmtPart != null && int.TryParse(fmtPart, NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals))
                                sb.Append(RoundAsWritten(v, decimals));
                            else if (fmtPart != null)
                                sb.Append(v.ToString(fmtPart, CultureInfo.InvariantCulture));
                            else
                                sb.Append(v.ToString(CultureInfo.InvariantCulture));
                            i = close + 1;
                            continue;
                        }
                    }
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        // Rounds half away from zero on the value as written (6.345f gives 6.35 at 2 decimals, as in TMP).
        static string RoundAsWritten(float v, int decimals)
        {
            decimals = Math.Max(0, Math.Min(15, decimals));
            if (float.IsNaN(v) || float.IsInfinity(v) || Math.Abs(v) > 7.9e27f) return Math.Round((double)v, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
            return Math.Round((decimal)v, Math.Min(decimals, 28), MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        // ---- Parsing and layout estimate ----

        /// <summary>The text without rich-text tags (when richText is on), as TMP shows it.</summary>
        public string GetParsedText() { return ParseText(m_text); }

        protected string ParseText(string source)
        {
            if (string.IsNullOrEmpty(source)) return string.Empty;
            string s = source;
            if (parseCtrlCharacters) s = s.Replace("\\n", "\n").Replace("\\t", "\t");
            if (!richText) return s;
            var sb = new StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == '<')
                {
                    int close = s.IndexOf('>', i + 1);
                    // Known tags are dropped without effect. A sprite tag leaves no character
                    // here, while TMP draws one glyph for it, and tags inside noparse are still
                    // stripped here, while TMP shows them as text.
                    if (close > i + 1 && IsTag(s.Substring(i + 1, close - i - 1))) { if (s.Substring(i + 1, close - i - 1).StartsWith("br", StringComparison.OrdinalIgnoreCase)) sb.Append('\n'); i = close + 1; continue; }
                }
                sb.Append(s[i]);
                i++;
            }
            return sb.ToString();
        }

        static bool IsTag(string inner)
        {
            string t = inner.TrimStart('/', '#');
            if (inner.StartsWith("#")) return inner.Length == 7 || inner.Length == 9 || inner.Length == 4 || inner.Length == 5;
            int end = 0;
            while (end < t.Length && (char.IsLetter(t[end]) || t[end] == '-')) end++;
            if (end == 0) return false;
            switch (t.Substring(0, end).ToLowerInvariant())
            {
                case "b": case "i": case "u": case "s": case "color": case "size": case "sprite": case "alpha": case "align": case "font": case "material":
                case "mark": case "link": case "style": case "sub": case "sup": case "br": case "nobr": case "noparse": case "indent": case "line-height":
                case "line-indent": case "margin": case "cspace": case "mspace": case "voffset": case "width": case "rotate": case "pos": case "space":
                case "lowercase": case "uppercase": case "smallcaps": case "allcaps": case "gradient": case "page": case "strikethrough": case "underline": case "font-weight":
                    return true;
            }
            return false;
        }

        float GlyphWidth(float size) { return size * GlyphWidthFactor + characterSpacing * size * 0.01f; }
        float LineHeight(float size) { return size * LineHeightFactor + lineSpacing * size * 0.01f; }

        /// <summary>Breaks the parsed text into lines, wrapping at spaces when it exceeds width.</summary>
        List<string> BreakLines(string parsed, float width, float size)
        {
            var lines = new List<string>();
            float glyph = GlyphWidth(size);
            foreach (var paragraph in parsed.Split('\n'))
            {
                if (!enableWordWrapping || float.IsInfinity(width) || width <= 0f || glyph <= 0f) { lines.Add(paragraph); continue; }
                // With fontSize 36 and characterSpacing 0 a glyph is 18 wide, so a 200-wide area
                // holds floor(200 / 18) = 11 characters per line; TMP measures each glyph's own
                // advance instead.
                int perLine = Math.Max(1, (int)Math.Floor(width / glyph + 0.0001f));
                string rest = paragraph;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut).TrimEnd());
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines;
        }

        /// <summary>Preferred size of the current text with no width limit.</summary>
        public Vector2 GetPreferredValues() { return GetPreferredValues(m_text, float.PositiveInfinity, float.PositiveInfinity); }
        public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(m_text, width, height); }
        public Vector2 GetPreferredValues(string text) { return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity); }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            Vector4 m = margin;
            float inner = float.IsInfinity(width) ? width : width - m.x - m.z;
            var lines = BreakLines(ParseText(text), inner, m_FontSize);
            float glyph = GlyphWidth(m_FontSize);
            float w = 0f;
            foreach (var l in lines) w = Mathf.Max(w, l.Length * glyph);
            float h = string.IsNullOrEmpty(text) ? 0f : lines.Count * LineHeight(m_FontSize);
            return new Vector2(w + m.x + m.z, h + m.y + m.w);
        }

        public Vector2 GetRenderedValues() { return GetRenderedValues(true); }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            var rt = rectTransform;
            float width = rt != null && rt.rect.width > 0f ? rt.rect.width : float.PositiveInfinity;
            Vector2 p = GetPreferredValues(m_text, width, float.PositiveInfinity);
            if (rt != null && overflowMode != TextOverflowModes.Overflow && rt.rect.height > 0f) p.y = Mathf.Min(p.y, rt.rect.height);
            return p;
        }

        /// <summary>Lays the text out in the current rect and fills textInfo (characters, words, lines, pages).</summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (m_TextInfo == null) m_TextInfo = new TMP_TextInfo(this);
            var info = m_TextInfo;
            info.Clear();
            string parsed = ParseText(m_text);
            var rt = rectTransform;
            Vector4 m = margin;
            float width = rt != null && rt.rect.width > 0f ? rt.rect.width - m.x - m.z : float.PositiveInfinity;
            float height = rt != null && rt.rect.height > 0f ? rt.rect.height - m.y - m.w : float.PositiveInfinity;
            var lines = parsed.Length == 0 ? new List<string>() : BreakLines(parsed, width, m_FontSize);

            float lineHeight = LineHeight(m_FontSize);
            // Pages hold floor(height / line height) lines, e.g. a 100-high area at fontSize 36
            // (43.2 per line) holds 2; TMP breaks pages on measured line heights.
            int linesPerPage = float.IsInfinity(height) || lineHeight <= 0f ? int.MaxValue : Math.Max(1, (int)Math.Floor(height / lineHeight + 0.0001f));
            var chars = new List<TMP_CharacterInfo>();
            var lineInfos = new List<TMP_LineInfo>();
            int pageCount = 0;
            for (int li = 0; li < lines.Count; li++)
            {
                int page = overflowMode == TextOverflowModes.Page ? li / linesPerPage : 0;
                pageCount = Math.Max(pageCount, page + 1);
                var line = new TMP_LineInfo { firstCharacterIndex = chars.Count, characterCount = lines[li].Length, width = lines[li].Length * GlyphWidth(m_FontSize) };
                foreach (char ch in lines[li])
                {
                    chars.Add(new TMP_CharacterInfo { character = ch, index = chars.Count, lineNumber = li, pageNumber = page, isVisible = !char.IsWhiteSpace(ch) && chars.Count < m_MaxVisibleCharacters });
                    if (ch == ' ') info.spaceCount++;
                }
                line.lastCharacterIndex = chars.Count - 1;
                lineInfos.Add(line);
            }
            info.characterCount = chars.Count;
            info.lineCount = lines.Count;
            info.pageCount = overflowMode == TextOverflowModes.Page ? Math.Max(pageCount, lines.Count > 0 ? 1 : 0) : (lines.Count > 0 ? 1 : 0);
            info.wordCount = parsed.Split(new[] { ' ', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Length;
            info.characterInfo = chars.ToArray();
            info.lineInfo = lineInfos.ToArray();
            var pages = new List<TMP_PageInfo>();
            for (int p = 0; p < info.pageCount; p++)
            {
                int first = -1, last = -1;
                foreach (var ci in info.characterInfo) if (ci.pageNumber == p) { if (first < 0) first = ci.index; last = ci.index; }
                pages.Add(new TMP_PageInfo { firstCharacterIndex = first, lastCharacterIndex = last });
            }
            info.pageInfo = pages.ToArray();
            // Only Truncate sets this flag, and the layout never cuts lines or adds an ellipsis;
            // TMP hides what overflows under Truncate and ends with an ellipsis character under
            // Ellipsis.
            isTextTruncated = overflowMode == TextOverflowModes.Truncate && lines.Count > linesPerPage;
            havePropertiesChanged = false;
        }

        public TMP_TextInfo GetTextInfo(string text)
        {
            string old = m_text;
            m_text = text ?? string.Empty;
            ForceMeshUpdate();
            m_text = old;
            var result = m_TextInfo;
            m_TextInfo = null;
            return result;
        }

        /// <summary>
        /// These do nothing because no mesh is built; in TMP they recompute padding, upload vertex
        /// changes or clear the mesh.
        /// </summary>
        public virtual void UpdateMeshPadding() { }
        public virtual void UpdateVertexData() { }
        public virtual void UpdateGeometry(Mesh mesh, int index) { }
        public virtual void ClearMesh() { }
        public virtual void ClearMesh(bool uploadGeometry) { }
        public virtual void ComputeMarginSize() { }
        public void ForceLayoutUpdate() { }
    }

    /// <summary>TextMeshPro text drawn on a Canvas.</summary>
    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        /// <summary>
        /// Stored only; TMP resizes the RectTransform to the preferred size when this is set.
        /// </summary>
        public bool autoSizeTextContainer { get; set; }
        public Vector4 maskOffset { get; set; }
    }

    /// <summary>TextMeshPro text drawn as a mesh in the world.</summary>
    public class TextMeshPro : TMP_Text, ILayoutElement
    {
        public bool autoSizeTextContainer { get; set; }
        /// <summary>
        /// Stored only; TMP passes sorting layer and order on to the MeshRenderer.
        /// </summary>
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
        public static TMP_SpriteAsset defaultSpriteAsset { get; set; }
        public static bool enableWordWrapping { get; set; } = true;
        public static float defaultFontSize { get; set; } = 36f;
    }
}
