// Stand-in for uGUI's interactive controls: Selectable, ColorBlock, Navigation, Button, Toggle, ToggleGroup, Slider, Scrollbar.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f),
                    selectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f),
                    disabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor.Equals(other.normalColor) && highlightedColor.Equals(other.highlightedColor) && pressedColor.Equals(other.pressedColor)
                && selectedColor.Equals(other.selectedColor) && disabledColor.Equals(other.disabledColor) && colorMultiplier == other.colorMultiplier && fadeDuration == other.fadeDuration;
        }
        public override bool Equals(object obj) { return obj is ColorBlock other && Equals(other); }
        public override int GetHashCode() { return normalColor.GetHashCode() ^ highlightedColor.GetHashCode() ^ pressedColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState>
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
        public bool Equals(SpriteState other) { return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite && selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite; }
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic, wrapAround = false }; } }

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger { get; set; } = "Normal";
        public string highlightedTrigger { get; set; } = "Highlighted";
        public string pressedTrigger { get; set; } = "Pressed";
        public string selectedTrigger { get; set; } = "Selected";
        public string disabledTrigger { get; set; } = "Disabled";
    }

    /// <summary>
    /// Base of the interactive controls: tracks hover, press and selection, and tints targetGraphic
    /// with the ColorBlock colour of its current state.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        static readonly List<Selectable> s_Selectables = new List<Selectable>();
        public static Selectable[] allSelectablesArray { get { return s_Selectables.ToArray(); } }
        public static int allSelectableCount { get { return s_Selectables.Count; } }
        public static int AllSelectablesNoAlloc(Selectable[] selectables)
        {
            int n = Math.Min(selectables.Length, s_Selectables.Count);
            for (int i = 0; i < n; i++) selectables[i] = s_Selectables[i];
            return n;
        }

        Navigation m_Navigation = Navigation.defaultNavigation;
        Transition m_Transition = Transition.ColorTint;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        SpriteState m_SpriteState;
        AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        bool m_Interactable = true;
        Graphic m_TargetGraphic;

        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public Transition transition { get { return m_Transition; } set { m_Transition = value; OnSetProperty(); } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; OnSetProperty(); } }
        public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; OnSetProperty(); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; OnSetProperty(); } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && ReferenceEquals(EventSystem.current.currentSelectedGameObject, gameObject))
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        /// <summary>The state the control is drawn in now.</summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        /// <summary>Interactable and not blocked by a non-interactable CanvasGroup above it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            if (gameObject == null) return true;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { if (!s_Selectables.Contains(this)) s_Selectables.Add(this); DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { s_Selectables.Remove(this); isPointerInside = isPointerDown = hasSelection = false; DoStateTransition(currentSelectionState, true); }

        void OnSetProperty() { DoStateTransition(currentSelectionState, true); }

        /// <summary>
        /// Only ColorTint and SpriteSwap change anything here. With Transition.Animation this stub
        /// sets no Animator trigger, whereas Unity fires the matching animationTriggers name.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (m_Transition == Transition.ColorTint && m_TargetGraphic != null)
            {
                Color c;
                switch (state)
                {
                    case SelectionState.Highlighted: c = m_Colors.highlightedColor; break;
                    case SelectionState.Pressed: c = m_Colors.pressedColor; break;
                    case SelectionState.Selected: c = m_Colors.selectedColor; break;
                    case SelectionState.Disabled: c = m_Colors.disabledColor; break;
                    default: c = m_Colors.normalColor; break;
                }
                float m = m_Colors.colorMultiplier;
                m_TargetGraphic.CrossFadeColor(new Color(c.r * m, c.g * m, c.b * m, c.a * m), instant ? 0f : m_Colors.fadeDuration, true, true);
            }
            else if (m_Transition == Transition.SpriteSwap && image != null)
            {
                Sprite s;
                switch (state)
                {
                    case SelectionState.Highlighted: s = m_SpriteState.highlightedSprite; break;
                    case SelectionState.Pressed: s = m_SpriteState.pressedSprite; break;
                    case SelectionState.Selected: s = m_SpriteState.selectedSprite; break;
                    case SelectionState.Disabled: s = m_SpriteState.disabledSprite; break;
                    default: s = null; break;
                }
                image.overrideSprite = s;
            }
        }

        protected bool IsHighlighted() { return IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection; }
        protected bool IsPressed() { return IsActive() && IsInteractable() && isPointerDown; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; DoStateTransition(currentSelectionState, false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(currentSelectionState, false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(currentSelectionState, false); }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) { eventData.Use(); next.Select(); }
        }

        /// <summary>The active selectable whose position lies furthest along dir (nearest first), as Unity's automatic navigation.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            // This stub measures between the two transform positions. Unity instead starts from
            // the point on this control's rect edge that faces dir and measures to the centre of
            // each other control's rect.
            float len = Mathf.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            if (len == 0f) return null;
            Vector3 d = new Vector3(dir.x / len, dir.y / len, dir.z / len);
            Vector3 pos = transform.position;
            float best = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (var sel in s_Selectables)
            {
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = sel.transform.position - pos;
                float dot = v.x * d.x + v.y * d.y + v.z * d.z;
                if (dot <= 0f) continue;
                float sq = v.x * v.x + v.y * v.y + v.z * v.z;
                float score = dot / sq;
                if (score > best) { best = score; bestPick = sel; }
            }
            return bestPick;
        }

        Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(dir);
            return null;
        }

        /// <summary>
        /// These directions are fixed world axes here, whereas Unity first rotates them by
        /// transform.rotation, so a rotated control searches along its own axes.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1f, 0f, 0f)); }
        public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, new Vector3(1f, 0f, 0f)); }
        public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, new Vector3(0f, 1f, 0f)); }
        public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, new Vector3(0f, -1f, 0f)); }
    }

    /// <summary>Invokes onClick when clicked (or submitted) while active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>
        /// Submitting here only invokes onClick. Unity's Button also shows the Pressed state
        /// briefly and then fades back to the current state.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    /// <summary>An on/off switch; in a ToggleGroup turning one on turns the others off.</summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); PlayEffect(true); }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        /// <summary>
        /// This stub registers with the group, and notifies it when on, whether or not this toggle
        /// is active. Unity's Toggle does both only while IsActive() is true.
        /// </summary>
        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); base.OnDisable(); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    /// <summary>Keeps at most one of its toggles on (exactly one unless allowSwitchOff).</summary>
    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            if (!m_Toggles.Contains(toggle)) throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }
        public Toggle GetFirstActiveToggle() { return m_Toggles.FirstOrDefault(t => t.isOn); }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            allowSwitchOff = old;
        }

        /// <summary>
        /// Nothing in this stub calls this method on its own. Unity's ToggleGroup also runs it in
        /// Start, so a group begins in a valid state there.
        /// </summary>
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0) { m_Toggles[0].isOn = true; NotifyToggleOn(m_Toggles[0]); }
            var on = ActiveToggles().ToList();
            if (on.Count > 1) { var first = GetFirstActiveToggle(); foreach (var t in on) if (t != first) t.isOn = false; }
        }
    }

    /// <summary>A value between minValue and maxValue (rounded when wholeNumbers), draggable along its rect.</summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_MinValue;
        float m_MaxValue = 1f;
        bool m_WholeNumbers;
        protected float m_Value;
        Direction m_Direction = Direction.LeftToRight;
        SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            return v;
        }

        /// <summary>
        /// Only the stored value and the event change here. Unity's Slider also moves the fillRect
        /// and handleRect anchors to match the new value, which this stub never does.
        /// </summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        public void SetDirection(Direction direction, bool includeRectLayouts)
        {
            bool oldVertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool oldReverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            this.direction = direction;
            if (!includeRectLayouts || transform == null) return;
            bool newVertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool newReverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            if (oldVertical != newVertical) RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, 0, true, true);
            if (oldReverse != newReverse) RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, newVertical ? 1 : 0, true, true);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }

        /// <summary>Sets the value from where the pointer is along the slider's rect.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            // When neither the handle nor the fill has a parent rect, this stub falls back to the
            // slider's own rect, whereas Unity then ignores the drag. The stub also keeps no
            // offset for where the handle was grabbed, so the value jumps to the pointer.
            RectTransform area = handleRect != null && handleRect.parent is RectTransform hp ? hp : (fillRect != null && fillRect.parent is RectTransform fp ? fp : transform as RectTransform);
            if (area == null) return;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            Rect r = area.rect;
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float size = vertical ? r.height : r.width;
            if (size <= 0f) return;
            float t = Mathf.Clamp01(((vertical ? local.y - r.yMin : local.x - r.xMin)) / size);
            normalizedValue = reverse ? 1f - t : t;
        }

        public override void OnPointerDown(PointerEventData eventData) { base.OnPointerDown(eventData); OnDrag(eventData); }

        /// <summary>
        /// Here the value changes even when the slider is not interactable or an explicit neighbour
        /// lies in that direction. Unity's Slider hands the move to base.OnMove in those cases.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            float step = wholeNumbers ? 1f : (maxValue - minValue) * 0.1f;
            bool vertical = m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float sign = reverse ? -1f : 1f;
            if (!vertical && eventData.moveDir == MoveDirection.Right) { value += step * sign; return; }
            if (!vertical && eventData.moveDir == MoveDirection.Left) { value -= step * sign; return; }
            if (vertical && eventData.moveDir == MoveDirection.Up) { value += step * sign; return; }
            if (vertical && eventData.moveDir == MoveDirection.Down) { value -= step * sign; return; }
            base.OnMove(eventData);
        }

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }

    /// <summary>A 0..1 scroll position with a handle size; numberOfSteps > 1 snaps the value.</summary>
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        float m_Size = 0.2f;
        int m_NumberOfSteps;
        ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; } = Direction.LeftToRight;
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value, true); } }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        /// <summary>
        /// Only the value and the event change here. Unity's Scrollbar also repositions handleRect,
        /// which this stub never does.
        /// </summary>
        void Set(float input, bool sendCallback)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
        /// <summary>
        /// This is empty here. Unity records where inside the handle the drag began, so the handle
        /// does not jump under the pointer.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }

        /// <summary>
        /// This stub measures in the scrollbar's own rect, whereas Unity uses the rect of
        /// handleRect's parent. The stub also lacks Unity's click-and-hold paging on pointer down
        /// and its arrow-key stepping in OnMove.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var area = transform as RectTransform;
            Vector2 local;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            Rect r = area.rect;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float length = (vertical ? r.height : r.width) * (1f - m_Size);
            if (length <= 0f) return;
            float handleHalf = (vertical ? r.height : r.width) * m_Size * 0.5f;
            float t = Mathf.Clamp01(((vertical ? local.y - r.yMin : local.x - r.xMin) - handleHalf) / length);
            value = reverse ? 1f - t : t;
        }

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
    }
}
