using UnityEngine;
using UnityEngine.UI;

namespace DRATEREX.Base.Language
{
    /// <summary>
    /// Puts the localized text of msgid, from the module that GetModuleKey names, into its Text.
    /// </summary>
    public abstract class DPBaseLanguageTextSnippet : MonoBehaviour
    {
        [SerializeField]
        private string msgid;

        [SerializeField]
        private Text text;

        protected abstract string GetModuleKey();

        protected virtual void Start()
        {
            string moduleKey = GetModuleKey();
            DPBaseLanguageManager.Instance.LoadModuleLanguage(moduleKey, () =>
            {
                text.text = DPBaseLanguageManager.Instance.GetModuleLocalizedText(moduleKey, msgid, false);
            });
        }
    }
}
