namespace DRATEREX.Deploy.Platforms
{
    public interface IPlatform
    {
        /// <summary>
        /// The name the build's runtime settings give the platform, e.g. "ios".
        /// </summary>
        string Name
        {
            get;
        }
    }
}
