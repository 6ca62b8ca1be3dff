// Stand-in for TextMeshPro's controls: TMP_Dropdown and TMP_InputField.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A list of options with a selected index; changing value raises onValueChanged and updates the caption.</summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// Unity does not serialize auto-properties, so option text, image and color set in the
        /// Inspector are not kept in this stub; TMP stores them in serialized fields.
        /// </summary>
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }
        }

        [Serializable]
        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        OptionDataList m_Options = new OptionDataList();
        DropdownEvent m_OnValueChanged = new DropdownEvent();
        int m_Value;

        public RectTransform template { get; set; }
        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Graphic placeholder { get; set; }
        public TMP_Text itemText { get; set; }
        public Image itemImage { get; set; }
        public float alphaFadeSpeed { get; set; } = 0.15f;
        public bool MultiSelect { get; set; }
        public bool IsExpanded { get; private set; }

        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value ?? new List<OptionData>(); RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { SetValue(value, true); } }

        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        void SetValue(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, placeholder != null ? -1 : 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) { captionImage.sprite = data != null ? data.image : null; captionImage.enabled = captionImage.sprite != null; }
            if (placeholder != null) placeholder.enabled = options.Count == 0 || m_Value == -1;
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = placeholder != null ? -1 : 0; RefreshShownValue(); }

        /// <summary>
        /// Only sets IsExpanded. TMP builds and shows a list of option items from template, but
        /// this stub creates nothing, so no option can be picked by clicking.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() { IsExpanded = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    /// <summary>Editable TMP text; changing text raises onValueChanged, ending the edit raises onSubmit/onEndEdit.</summary>
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICancelHandler, ICanvasElement, ILayoutElement, IScrollHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
        [Serializable] public class TouchScreenKeyboardEvent : UnityEvent<int> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = string.Empty;
        int m_CharacterLimit;
        bool m_Focused;

        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public TMP_FontAsset fontAsset { get; set; }
        public float pointSize { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public bool readOnly { get; set; }
        public bool richText { get; set; } = true;
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public char asteriskChar { get; set; } = '*';
        public int caretPosition { get; set; }
        public int stringPosition { get { return caretPosition; } set { caretPosition = value; } }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public int selectionStringAnchorPosition { get; set; }
        public int selectionStringFocusPosition { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color caretColor { get; set; }
        public Color selectionColor { get; set; }
        public bool customCaretColor { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }
        public bool resetOnDeActivation { get; set; } = true;
        public bool restoreOriginalTextOnEscape { get; set; } = true;
        public bool onFocusSelectAll { get; set; } = true;
        public bool isRichTextEditingAllowed { get; set; }
        public float scrollSensitivity { get; set; } = 1f;
        public OnValidateInput onValidateInput { get; set; }

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TextSelectionEvent onTextSelection { get; set; } = new TextSelectionEvent();
        public TextSelectionEvent onEndTextSelection { get; set; } = new TextSelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public TouchScreenKeyboardEvent onTouchScreenKeyboardStatusChanged { get; set; } = new TouchScreenKeyboardEvent();

        public bool isFocused { get { return m_Focused; } }
        public bool wasCanceled { get; private set; }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text.Substring(0, m_CharacterLimit), true); }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected virtual void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (!multiLine) v = v.Replace("\n", string.Empty).Replace("\r", string.Empty);
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) return;
            m_Text = v;
            caretPosition = Math.Min(caretPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        void UpdateLabel()
        {
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            // Focus takes effect at once here, and the caret goes to the end with nothing
            // selected. TMP defers activation to its next LateUpdate, so isFocused turns true a
            // frame later there, and with onFocusSelectAll it selects the whole text.
            if (!IsActive() || !IsInteractable() || m_Focused) return;
            m_Focused = true;
            wasCanceled = false;
            caretPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_Focused) return;
            m_Focused = false;
            if (clearSelection) selectionAnchorPosition = selectionFocusPosition = caretPosition;
            onEndEdit.Invoke(m_Text);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }
        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; if (!shift) selectionAnchorPosition = caretPosition; selectionFocusPosition = caretPosition; }
        public void MoveTextStart(bool shift) { caretPosition = 0; if (!shift) selectionAnchorPosition = 0; selectionFocusPosition = 0; }
        public void MoveToEndOfLine(bool shift, bool ctrl) { MoveTextEnd(shift); }
        public void MoveToStartOfLine(bool shift, bool ctrl) { MoveTextStart(shift); }
        public void SetGlobalPointSize(float size) { pointSize = size; if (textComponent != null) textComponent.fontSize = size; }
        public void SetGlobalFontAsset(TMP_FontAsset font) { fontAsset = font; if (textComponent != null) textComponent.font = font; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }

        /// <summary>Submitting a focused field raises onSubmit and ends the edit (onEndEdit), like pressing Enter.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        /// <summary>
        /// Sets wasCanceled and ends the edit but never puts the text back. TMP restores the text
        /// from the start of the edit when restoreOriginalTextOnEscape is on.
        /// </summary>
        public virtual void OnCancel(BaseEventData eventData) { wasCanceled = true; DeactivateInputField(); }
        /// <summary>
        /// Empty here, while TMP reads the keyboard in this method when the field is focused. In
        /// this stub typing changes nothing, and text changes only through text,
        /// SetTextWithoutNotify or characterLimit.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        /// <summary>
        /// Drag selection and wheel scrolling do nothing in this stub, unlike TMP.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData eventData) { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return textComponent != null ? textComponent.preferredWidth : 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return textComponent != null ? textComponent.preferredHeight : 0f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 1; } }
    }
}
