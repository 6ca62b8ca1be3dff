// Stand-in for uGUI's ScrollRect, Dropdown and InputField.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scrolls content inside viewport. The normalized position is computed from where the content's
    /// rect lies relative to the viewport's rect (content is expected to be a child of the viewport).
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        Scrollbar m_HorizontalScrollbar;
        Scrollbar m_VerticalScrollbar;
        ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_PointerStartLocal;
        Vector2 m_ContentStartPosition;
        bool m_Dragging;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// These values are only stored. This stub has no per-frame update, so velocity, inertia,
        /// deceleration and elastic spring-back never move the content, unlike in Unity, which
        /// applies them every frame.
        /// </summary>
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        /// <summary>
        /// Scrollbar visibility and scrollbar spacing are stored but never applied in this stub.
        /// Unity hides the scrollbars in the auto-hide modes and can resize the viewport for them.
        /// </summary>
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar = value;
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        // Content's rect in the viewport's local space (content's local position plus its own rect).
        bool GetBounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            contentMin = contentSize = viewMin = viewSize = 0f;
            var view = viewRect;
            if (content == null || view == null) return false;
            Rect c = content.rect;
            Vector3 cp = content.localPosition;
            Vector3 s = content.localScale;
            Rect v = view.rect;
            if (axis == 0) { contentMin = cp.x + c.xMin * s.x; contentSize = c.width * s.x; viewMin = v.xMin; viewSize = v.width; }
            else { contentMin = cp.y + c.yMin * s.y; contentSize = c.height * s.y; viewMin = v.yMin; viewSize = v.height; }
            return true;
        }

        float GetNormalized(int axis)
        {
            float cMin, cSize, vMin, vSize;
            if (!GetBounds(axis, out cMin, out cSize, out vMin, out vSize)) return 0f;
            if (cSize <= vSize) return (vMin > cMin) ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void SetNormalized(float value, int axis)
        {
            float cMin, cSize, vMin, vSize;
            if (!GetBounds(axis, out cMin, out cSize, out vMin, out vSize)) return;
            float hidden = cSize - vSize;
            float newMin = vMin - value * hidden;
            float delta = newMin - cMin;
            if (Mathf.Abs(delta) <= 0.0001f) return;
            Vector2 ap = content.anchoredPosition;
            if (axis == 0) ap.x += delta; else ap.y += delta;
            content.anchoredPosition = ap;
            velocity = new Vector2(axis == 0 ? 0f : velocity.x, axis == 1 ? 0f : velocity.y);
            UpdateScrollbars();
            // This stub raises onValueChanged at once. Unity raises it in its late update, once
            // the bounds have changed.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }

        protected virtual void SetNormalizedPosition(float value, int axis) { SetNormalized(value, axis); }
        void SetHorizontalNormalizedPosition(float value) { SetNormalizedPosition(value, 0); }
        void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

        void UpdateScrollbars()
        {
            float cMin, cSize, vMin, vSize;
            if (m_HorizontalScrollbar != null && GetBounds(0, out cMin, out cSize, out vMin, out vSize))
            {
                m_HorizontalScrollbar.size = cSize > 0f ? Mathf.Clamp01(vSize / cSize) : 1f;
                m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null && GetBounds(1, out cMin, out cSize, out vMin, out vSize))
            {
                m_VerticalScrollbar.size = cSize > 0f ? Mathf.Clamp01(vSize / cSize) : 1f;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
        }

        void MoveContent(Vector2 newPosition)
        {
            if (!horizontal) newPosition.x = content.anchoredPosition.x;
            if (!vertical) newPosition.y = content.anchoredPosition.y;
            content.anchoredPosition = newPosition;
            // Only Clamped limits the content in this stub. With Elastic, the content drags freely
            // past the edges, without the rubber-band resistance Unity applies.
            if (movementType == MovementType.Clamped)
            {
                if (horizontal) SetNormalized(Mathf.Clamp01(horizontalNormalizedPosition), 0);
                if (vertical) SetNormalized(Mathf.Clamp01(verticalNormalizedPosition), 1);
            }
            UpdateScrollbars();
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void StopMovement() { velocity = new Vector2(0f, 0f); }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Vector2 pos = content.anchoredPosition;
            MoveContent(new Vector2(pos.x + delta.x * scrollSensitivity, pos.y + delta.y * scrollSensitivity));
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = new Vector2(0f, 0f); }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            m_PointerStartLocal = new Vector2(0f, 0f);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocal);
            m_ContentStartPosition = content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out local)) return;
            MoveContent(new Vector2(m_ContentStartPosition.x + local.x - m_PointerStartLocal.x, m_ContentStartPosition.y + local.y - m_PointerStartLocal.y));
        }

        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }

        public virtual void Rebuild(CanvasUpdate executing) { if (executing == CanvasUpdate.PostLayout) UpdateScrollbars(); }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return -1f; } }
        public virtual float preferredWidth { get { return -1f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return -1f; } }
        public virtual float preferredHeight { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return -1; } }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { UpdateScrollbars(); }
    }

    /// <summary>A list of options with a selected index; changing value raises onValueChanged and updates the caption.</summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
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
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        public float alphaFadeSpeed { get; set; } = 0.15f;
        public bool IsExpanded { get; private set; }

        public List<OptionData> options { get { return m_Options.options; } set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public int value { get { return m_Value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        void Set(int v, bool sendCallback)
        {
            if (v == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
            if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
            if (captionImage != null) { captionImage.sprite = data != null ? data.image : null; captionImage.enabled = captionImage.sprite != null; }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void AddOptions(List<Sprite> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

        /// <summary>
        /// Only the flag changes in this stub. Unity's Show also builds the option list from the
        /// template, and its Hide fades that list out and destroys it.
        /// </summary>
        public void Show() { if (IsActive() && IsInteractable()) IsExpanded = true; }
        public void Hide() { IsExpanded = false; }

        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }

    /// <summary>Editable text; changing text raises onValueChanged, ending the edit raises onEndEdit/onSubmit.</summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler, ICanvasElement, ILayoutElement
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = string.Empty;
        int m_CharacterLimit;
        bool m_Focused;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public bool readOnly { get; set; }
        public bool multiLine { get { return lineType != LineType.SingleLine; } }
        public char asteriskChar { get; set; } = '*';
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color selectionColor { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get { return m_Focused; } }
        public bool wasCanceled { get; private set; }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) SetText(m_Text.Substring(0, m_CharacterLimit), true); }
        }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        /// <summary>
        /// This stub ignores characterValidation and onValidateInput. Unity runs each character of
        /// assigned text through the validator when either is set.
        /// </summary>
        protected virtual void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (!multiLine) v = v.Replace("\0", string.Empty);
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) return;
            m_Text = v;
            caretPosition = Math.Min(caretPosition, m_Text.Length);
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string(asteriskChar, m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>
        /// Focus takes effect at once in this stub. Unity defers activation to its next late
        /// update, so isFocused stays false until then.
        /// </summary>
        public void ActivateInputField() { if (!IsActive() || !IsInteractable()) return; m_Focused = true; wasCanceled = false; }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            onEndEdit.Invoke(m_Text);
        }
        public void ForceLabelUpdate() { if (textComponent != null) textComponent.text = m_Text; }
        public void MoveTextEnd(bool shift) { caretPosition = m_Text.Length; if (!shift) selectionAnchorPosition = caretPosition; selectionFocusPosition = caretPosition; }
        public void MoveTextStart(bool shift) { caretPosition = 0; if (!shift) selectionAnchorPosition = 0; selectionFocusPosition = 0; }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }

        /// <summary>Submitting ends the edit: onSubmit then onEndEdit, as when Enter is pressed.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        /// <summary>
        /// This stub leaves the body empty, so key presses never edit the text. Unity handles
        /// typing, caret movement and Escape cancellation here.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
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
