// Stand-in for Unity's Screen, SystemInfo, QualitySettings and UnityEngine.Rendering's device types: the
// screen size and device values are the ones the host sets in EngineHost (by default a screen of 1920 x 1080 and a
// machine without a graphics device, as Unity reports in batch mode without graphics); the quality level is kept.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D11 = 2, Direct3D12 = 18, Vulkan = 21, Null = 4 }
}

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return EngineHost.ScreenWidth; } }

        public static int height { get { return EngineHost.ScreenHeight; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return EngineHost.DeviceModel; } }

        public static int systemMemorySize { get { return EngineHost.SystemMemorySize; } }

        public static int processorCount { get { return EngineHost.ProcessorCount; } }

        public static string graphicsDeviceName { get { return EngineHost.GraphicsDeviceName; } }

        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return EngineHost.GraphicsDeviceType; } }

        public static string graphicsDeviceVersion { get { return EngineHost.GraphicsDeviceVersion; } }

        public static int graphicsMemorySize { get { return EngineHost.GraphicsMemorySize; } }
    }

    public static class QualitySettings
    {
        static int level;

        // Unity's default quality levels.
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static int masterTextureLimit { get; set; }

        public static int GetQualityLevel() { return level; }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Mathf.Clamp(index, 0, names.Length - 1); }

        internal static void Reset()
        {
            level = 0;
            masterTextureLimit = 0;
        }
    }
}
