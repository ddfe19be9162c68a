using System;
using UnityEngine;

namespace DRATEREX.Base.Language
{
    public static class DPBaseLanguageChecker
    {
        /// <summary>
        /// The device language when the SDK has it under the same name, else English. Plain
        /// "Chinese" is not one of them, and EnglishAU and EnglishGB are never returned.
        /// </summary>
        public static DPBaseLanguage GetLanguage()
        {
            DPBaseLanguage language;
            return Enum.TryParse(Application.systemLanguage.ToString(), out language) ? language : DPBaseLanguage.English;
        }
    }
}
