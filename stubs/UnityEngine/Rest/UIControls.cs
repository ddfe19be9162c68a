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

        bool m_Interactable = true;
        bool pointerDown;
        bool pointerInside;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Transition transition { get; set; } = Transition.ColorTint;

        public Graphic targetGraphic { get; set; }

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

        public virtual void OnPointerDown(PointerEventData eventData) { pointerDown = true; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerUp(PointerEventData eventData) { pointerDown = false; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; DoStateTransition(currentSelectionState, false); }

        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; DoStateTransition(currentSelectionState, false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        bool m_IsOn;

        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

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
        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }

        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }

        public bool wholeNumbers { get; set; }

        public float value
        {
            get { return m_Value; }
            set
            {
                var v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }
    }

    // Drags move the content; after a drag the content glides on with a velocity that decays each frame.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        bool dragging;
        Vector2 lastPosition;

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public bool inertia { get; set; } = true;

        public float decelerationRate { get; set; } = 0.135f;

        public Vector2 velocity { get; set; }

        public virtual void OnBeginDrag(PointerEventData eventData) { dragging = true; }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || content == null) return;
            var d = eventData.delta;
            if (!horizontal) d.x = 0f;
            if (!vertical) d.y = 0f;
            content.anchoredPosition += d;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { dragging = false; }

        public virtual void StopMovement() { velocity = Vector2.zero; }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            var dt = Time.unscaledDeltaTime;
            if (dragging)
            {
                if (dt > 0f) velocity = Vector2.Lerp(velocity, (content.anchoredPosition - lastPosition) / dt, dt * 10f);
            }
            else if (inertia && velocity != Vector2.zero)
            {
                velocity *= Mathf.Pow(decelerationRate, dt);
                if (velocity.magnitude < 1f) velocity = Vector2.zero;
                content.anchoredPosition += velocity * dt;
            }
            lastPosition = content.anchoredPosition;
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

        public Vector2 spacing { get; set; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
