namespace DRATEREX.Deploy.Platforms.Others
{
    /// <summary>
    /// A build whose runtime settings name no store platform; no store is set up for it.
    /// </summary>
    public class UnknownPlatform : Platform
    {
        public UnknownPlatform() : base("unknown") { }
    }
}
