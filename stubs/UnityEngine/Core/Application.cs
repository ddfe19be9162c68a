// Stand-in for Unity's UnityEngine.Application: paths, platform and quit kept for real (the persistent data
// folder is the one the host sets in EngineHost); OpenURL opens nothing.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always false here, as platform only ever gives a desktop player; Unity gives true on
        /// Android and iOS.
        /// </summary>
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.Name.StartsWith("zh")) return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                return Enum.TryParse(culture.Parent.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }
        /// <summary>
        /// Only sets a flag that EngineHost.Run checks, where Unity's player quits the application.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
        public static void OpenURL(string url) { }
    }
}
