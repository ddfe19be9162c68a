using DRATEREX.Deploy.Platforms;

namespace DRATEREX.Base.Data
{
    /// <summary>
    /// What DPBase knows of the running build.
    /// </summary>
    public class DPBaseRuntimeCoreData
    {
        public readonly DPBaseBuildInformationData buildInformationData = new DPBaseBuildInformationData();
    }

    public class DPBaseBuildInformationData
    {
        /// <summary>
        /// The build's platform name, such as "ios", "google" or "amazon".
        /// </summary>
        public readonly string platform = BuildChecker.GetPlatform().Name;
    }
}
