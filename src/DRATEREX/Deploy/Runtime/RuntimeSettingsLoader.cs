using UnityEngine;

namespace DRATEREX.Deploy.Runtime
{
    /// <summary>
    /// Reads the build's runtime settings, which the deploy step writes as Key=Value lines into the
    /// Resources text asset DPRuntimeSettings. A build without it has no setting.
    /// </summary>
    public class RuntimeSettingsLoader : IRuntimeSettingsLoader
    {
        public const string ResourcePath = "DPRuntimeSettings";

        public bool GetValue(string key, out string value)
        {
            value = null;
            TextAsset settings = Resources.Load<TextAsset>(ResourcePath);
            if (settings == null)
            {
                return false;
            }

            foreach (string line in settings.text.Split('\n'))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim() == key)
                {
                    value = line.Substring(separator + 1).Trim();
                    return true;
                }
            }

            return false;
        }
    }
}
