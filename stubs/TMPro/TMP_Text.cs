// Stand-in for TextMesh Pro (namespace TMPro): the text components keep their text and font; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text;
        [SerializeField] TMP_FontAsset m_fontAsset;

        public string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
