/*
 * Extends a UI button so that a colour-tint state change tints every Graphic under the target
 * graphic, not only the target itself. On each state change, the state picks a colour from the
 * button's colour block (any unlisted state maps to black). That colour is scaled by the colour
 * multiplier and cross-faded on each cached graphic, and colour tint is the only transition
 * handled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.IAP.Overlay.Unity
{
    public class MultiImageButton : Button
    {
        /// <summary>
        /// Collected on first read from the target graphic's object and its children, then reused;
        /// graphics added to that hierarchy later are never picked up.
        /// </summary>
        private Graphic[] _graphics;
		
        protected Graphic[] Graphics
        {
            get
            {
                if (_graphics == null)
                {
                    _graphics = targetGraphic.transform.GetComponentsInChildren<Graphic>();
                }
                return _graphics;
            }
        }
		
        protected override void DoStateTransition(
            Selectable.SelectionState state,
            bool instant)
        {
            Color c;

            switch (state)
            {
                case Selectable.SelectionState.Normal:
                    c = colors.normalColor;
                    break;
                case Selectable.SelectionState.Highlighted:
                    c = colors.highlightedColor;
                    break;
                case Selectable.SelectionState.Pressed:
                    c = colors.pressedColor;
                    break;
                case Selectable.SelectionState.Disabled:
                    c = colors.disabledColor;
                    break;
                default:
                    c = Color.black;
                    break;
            }

            if (gameObject.activeInHierarchy)
            {
                switch (transition)
                {
                    case Transition.ColorTint:
                        ColorTween(c * colors.colorMultiplier, instant);
                        break;
                    default:
                        // Any transition other than colour tint throws while the button is active
                        // in the hierarchy, so a button set to sprite swap or animation fails on
                        // its first state change.
                        throw new System.NotSupportedException();
                }
            }
        }
		
        private void ColorTween(Color targetColor, bool instant)
        {
            // Graphics reads targetGraphic, so this check must come before the loop to avoid
            // dereferencing a missing target.
            if (targetGraphic == null)
            {
                return;
            }

            foreach (var graphic in Graphics)
            {
                graphic.CrossFadeColor(
                    targetColor,
                    instant ? 0f : colors.fadeDuration,
                    true,
                    true);
            }
        }
    }
}
