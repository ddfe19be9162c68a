// Stand-in for Unity's UnityEngine.UI graphics: Graphic, Image and Text keep colour, sprite, type and text;
// colour fades run over frames on the CanvasRenderer colour. Nothing is drawn.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        Coroutine fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        [field: SerializeField] public bool raycastTarget { get; set; } = true;

        [field: SerializeField] public virtual Material material { get; set; }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>
        /// Unity's Graphic requires a CanvasRenderer on its object. This stub has no such
        /// requirement and adds one the first time the property is read.
        /// </summary>
        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var from = canvasRenderer.GetColor();
            if (!useAlpha) targetColor.a = from.a;
            if (fade != null) StopCoroutine(fade);
            fade = null;
            // As in Unity, an inactive graphic or a zero duration takes the colour at once.
            if (duration <= 0f || !gameObject.activeInHierarchy) canvasRenderer.SetColor(targetColor);
            else fade = StartCoroutine(Fade(from, targetColor, duration, ignoreTimeScale));
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var target = canvasRenderer.GetColor();
            target.a = alpha;
            CrossFadeColor(target, duration, ignoreTimeScale, true);
        }

        IEnumerator Fade(Color from, Color to, float duration, bool ignoreTimeScale)
        {
            for (var t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                canvasRenderer.SetColor(Color.Lerp(from, to, t / duration));
                yield return null;
            }
            canvasRenderer.SetColor(to);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [field: SerializeField] public Sprite sprite { get; set; }

        [field: SerializeField] public Type type { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
