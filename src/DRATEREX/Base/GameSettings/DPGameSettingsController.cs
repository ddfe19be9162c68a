using System;
using UnityEngine;

namespace DRATEREX.Base.GameSettings
{
    /// <summary>
    /// The game's settings page: each module's on/off status, kept in PlayerPrefs. Everything is on
    /// until switched off, except the custom toggle, whose default the game gives.
    /// </summary>
    public static class DPGameSettingsController
    {
        private const string KeyPrefix = "DPGameSettings_";
        private static bool customToggleDefault;

        public static event Action<DPGameSettingsModuleType> OnSettingsDataChangedWithType;

        /// <summary>
        /// The label the settings page shows on the custom toggle.
        /// </summary>
        public static string CustomToggleText { get; private set; }

        public static void SetupCustomToggle(string text, bool defaultStatus)
        {
            CustomToggleText = text;
            customToggleDefault = defaultStatus;
        }

        public static bool GetModuleStatus(DPGameSettingsModuleType type)
        {
            bool defaultStatus = type != DPGameSettingsModuleType.CUSTOM || customToggleDefault;
            return PlayerPrefs.GetInt(KeyPrefix + type, defaultStatus ? 1 : 0) == 1;
        }

        /// <summary>
        /// What a toggle of the settings page calls.
        /// </summary>
        public static void SetModuleStatus(DPGameSettingsModuleType type, bool enabled)
        {
            PlayerPrefs.SetInt(KeyPrefix + type, enabled ? 1 : 0);
            OnSettingsDataChangedWithType?.Invoke(type);
        }
    }
}
