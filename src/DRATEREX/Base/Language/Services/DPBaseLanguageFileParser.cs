/*
 * Turns the text of a gettext language file into a msgid-to-msgstr table for
 * DPBaseLanguageManager, pairing each msgstr line with the msgid line before it.
 */
using System.Collections.Generic;

namespace DRATEREX.Base.Language.Services
{
    public static class DPBaseLanguageFileParser
    {
        /// <summary>
        /// Reads the one-line msgid "..." / msgstr "..." pairs of a gettext file into a table from
        /// msgid to msgstr. Other lines, comments included, are skipped.
        /// </summary>
        public static Dictionary<string, string> Parse(string text)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            // Holds the msgid waiting for its msgstr; while it is null, a msgstr line is dropped.
            string msgid = null;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("msgid "))
                {
                    // A later msgid replaces one still pending, so a msgid with no msgstr adds
                    // nothing.
                    msgid = Unquote(line.Substring(6));
                }
                else if (line.StartsWith("msgstr ") && msgid != null)
                {
                    // A repeated msgid keeps its last msgstr.
                    texts[msgid] = Unquote(line.Substring(7));
                    msgid = null;
                }
            }

            return texts;
        }

        private static string Unquote(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                value = value.Substring(1, value.Length - 2);
            }

            // Only \" and \n are unescaped; e.g. msgstr "Say \"hi\"" yields Say "hi".
            return value.Replace("\\\"", "\"").Replace("\\n", "\n");
        }
    }
}
