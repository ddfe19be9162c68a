/*
 * Maps the build's Platform runtime setting to one of four store platform objects, matching names
 * without regard to case and falling back to UnknownPlatform.
 */
using System;
using DRATEREX.Deploy.Platforms.Others;
using DRATEREX.Deploy.Runtime;

namespace DRATEREX.Deploy.Platforms
{
    public static class BuildChecker
    {
        /// <summary>
        /// The platform named by the Platform runtime setting (case is ignored), else UnknownPlatform.
        /// </summary>
        public static IPlatform GetPlatform()
        {
            string name;
            new RuntimeSettingsLoader().GetValue(CommonRuntimeSettings.Platform.ToString(), out name);
            foreach (IPlatform platform in new IPlatform[] { new IOS(), new Google(), new Amazon(), new Huawei() })
            {
                // OrdinalIgnoreCase lets "IOS" or "Ios" match the "ios" of IOS; each call builds
                // new objects, so two calls return distinct instances.
                if (string.Equals(platform.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return platform;
                }
            }

            return new UnknownPlatform();
        }
    }
}
