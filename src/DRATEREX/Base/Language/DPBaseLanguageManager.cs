using System;
using System.Collections.Generic;
using DRATEREX.Base.Iso;
using DRATEREX.Base.Language.Services;
using UnityEngine;

namespace DRATEREX.Base.Language
{
    /// <summary>
    /// Texts of each module in the device language, read from the Resources text asset
    /// DPLanguages/{module}/{ISO code} (gettext msgid/msgstr pairs). A text with no translation
    /// stays as its msgid, which is the English text.
    /// </summary>
    public class DPBaseLanguageManager
    {
        private static DPBaseLanguageManager instance;
        private readonly Dictionary<string, Dictionary<string, string>> moduleTexts = new Dictionary<string, Dictionary<string, string>>();

        public static DPBaseLanguageManager Instance
        {
            get { return instance ?? (instance = new DPBaseLanguageManager()); }
        }

        public DPBaseLanguage Language { get; } = DPBaseLanguageChecker.GetLanguage();

        /// <summary>
        /// Reads the module's texts once; onLoaded runs before this returns.
        /// </summary>
        public void LoadModuleLanguage(string moduleKey, Action onLoaded)
        {
            if (!moduleTexts.ContainsKey(moduleKey))
            {
                TextAsset asset = Resources.Load<TextAsset>("DPLanguages/" + moduleKey + "/" + DPBaseIsoCodes.GetCode(Language));
                moduleTexts[moduleKey] = DPBaseLanguageFileParser.Parse(asset != null ? asset.text : string.Empty);
            }

            onLoaded?.Invoke();
        }

        public string GetModuleLocalizedText(string moduleKey, string msgid, bool upperCase)
        {
            Dictionary<string, string> texts;
            string text;
            if (!moduleTexts.TryGetValue(moduleKey, out texts) || !texts.TryGetValue(msgid, out text) || text.Length == 0)
            {
                text = msgid;
            }

            return upperCase ? text.ToUpper() : text;
        }
    }
}
