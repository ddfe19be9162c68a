/*
 * Gives each store platform a fixed lowercase Name, set once in its constructor, which
 * BuildChecker compares with the Platform runtime setting and ToString returns.
 */
namespace DRATEREX.Deploy.Platforms
{
    public abstract class Platform : IPlatform
    {
        protected Platform(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The private setter leaves Platform's constructor as the only place that sets it.
        /// </summary>
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class IOS : Platform
    {
        public IOS() : base("ios") { }
    }

    public class Google : Platform
    {
        public Google() : base("google") { }
    }

    public class Amazon : Platform
    {
        public Amazon() : base("amazon") { }
    }

    public class Huawei : Platform
    {
        public Huawei() : base("huawei") { }
    }
}
