// Stand-in for Unity's UnityEngine.UI controls: Selectable with its colour-tint states, Button, Toggle, Slider and
// ScrollRect keep their values and raise their events when the host sends pointer events. Layout components keep
// their settings and lay nothing out. Nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        [SerializeField] bool m_Interactable = true;
        bool pointerDown;
        bool pointerInside;

        [field: SerializeField] public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        [field: SerializeField] public Transition transition { get; set; } = Transition.ColorTint;

        [field: SerializeField] public Graphic targetGraphic { get; set; }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; DoStateTransition(currentSelectionState, false); }
        }

        public virtual bool IsInteractable() { return m_Interactable; }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (pointerDown) return SelectionState.Pressed;
                return pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        protected virtual void OnEnable() { DoStateTransition(currentSelectionState, true); }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            var block = colors;
            var c = state == SelectionState.Disabled ? block.disabledColor
                : state == SelectionState.Pressed ? block.pressedColor
                : state == SelectionState.Highlighted ? block.highlightedColor : block.normalColor;
            targetGraphic.CrossFadeColor(c * block.colorMultiplier, instant ? 0f : block.fadeDuration, true, true);
        }

        /// <summary>
        /// Unity reacts here only to the left button and also makes the object the EventSystem's
        /// selected one. This stub takes any button and selects nothing.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { pointerDown = true; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerUp(PointerEventData eventData) { pointerDown = false; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; DoStateTransition(currentSelectionState, false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        /// <summary>
        /// Unity's Button clicks only on the left button. This stub invokes onClick for any button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] bool m_IsOn;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        /// <summary>
        /// Unity's Toggle can belong to a ToggleGroup that turns the others off. This stub has no
        /// group.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] float m_Value;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }

        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

        public float value
        {
            get { return m_Value; }
            set
            {
                var v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // Drags move the content; after a drag the content glides on with a velocity that decays each frame.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        bool dragging;
        Vector2 lastPosition;

        [field: SerializeField] public RectTransform content { get; set; }

        [field: SerializeField] public RectTransform viewport { get; set; }

        [field: SerializeField] public bool horizontal { get; set; } = true;

        [field: SerializeField] public bool vertical { get; set; } = true;

        public Vector2 velocity { get; set; }

        public virtual void OnBeginDrag(PointerEventData eventData) { dragging = true; }

        /// <summary>
        /// Unity converts the pointer position into the view's local space and keeps the content
        /// within its movement type's limits. This stub adds the raw screen delta with no limit.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || content == null) return;
            var d = eventData.delta;
            if (!horizontal) d.x = 0f;
            if (!vertical) d.y = 0f;
            content.anchoredPosition += d;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        // As in Unity: 0 when the content's low edge meets the view's, 1 when its high edge does.
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalized(0, value); } }

        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(1, value); } }

        RectTransform View { get { return viewport != null ? viewport : (RectTransform)transform; } }

        // The content's low corner in the view's space, and how much of the content lies outside the view.
        float ContentMin(int axis, out float hidden)
        {
            var view = View;
            var min = view.InverseTransformPoint(content.TransformPoint(new Vector3(content.rect.xMin, content.rect.yMin, 0f)));
            var max = view.InverseTransformPoint(content.TransformPoint(new Vector3(content.rect.xMax, content.rect.yMax, 0f)));
            hidden = (max[axis] - min[axis]) - view.rect.size[axis];
            return min[axis];
        }

        float ViewMin(int axis) { return axis == 0 ? View.rect.xMin : View.rect.yMin; }

        float GetNormalized(int axis)
        {
            float contentMin = ContentMin(axis, out float hidden);
            if (hidden <= 0f) return ViewMin(axis) > contentMin ? 1f : 0f;
            return (ViewMin(axis) - contentMin) / hidden;
        }

        void SetNormalized(int axis, float value)
        {
            float contentMin = ContentMin(axis, out float hidden);
            var shift = Vector2.zero;
            shift[axis] = ViewMin(axis) - value * hidden - contentMin;
            content.anchoredPosition += shift;
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            var dt = Time.unscaledDeltaTime;
            if (dragging)
            {
                if (dt > 0f) velocity = Vector2.Lerp(velocity, (content.anchoredPosition - lastPosition) / dt, dt * 10f);
            }
            else if (velocity != Vector2.zero)
            {
                // Unity damps and zeroes each axis separately, below 1 per axis, and glides only
                // when inertia is on. This stub has no inertia switch and stops the whole velocity
                // once its length drops below 1.
                velocity *= Mathf.Pow(0.135f, dt);
                if (velocity.magnitude < 1f) velocity = Vector2.zero;
                content.anchoredPosition += velocity * dt;
            }
            lastPosition = content.anchoredPosition;
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        [field: SerializeField] public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        [field: SerializeField] public Vector2 spacing { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        [field: SerializeField] public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
