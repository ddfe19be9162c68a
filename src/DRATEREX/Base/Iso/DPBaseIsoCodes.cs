using DRATEREX.Base.Language;

namespace DRATEREX.Base.Iso
{
    public static class DPBaseIsoCodes
    {
        /// <summary>
        /// In DPBaseLanguage order, which starts at 1.
        /// </summary>
        private static readonly string[] codes =
        {
            "zh-Hans", "zh-Hant", "da", "nl", "en", "en-AU", "en-GB", "fi", "fr", "de",
            "id", "it", "ja", "ko", "pt", "ru", "es", "sv", "tr"
        };

        /// <summary>
        /// The ISO 639-1 code of the language, with a script or region where the SDK tells two
        /// apart, e.g. "zh-Hant" or "en-GB".
        /// </summary>
        public static string GetCode(DPBaseLanguage language)
        {
            return codes[(int)language - 1];
        }
    }
}
