// Stand-in for Unity's UnityEngine.RemoteSettings (remote config over the network): no server is reached, so no
// key is there and Updated is never raised.
namespace UnityEngine
{
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;
        public static bool HasKey(string key) => false;
        public static string GetString(string key, string defaultValue = "") => defaultValue;
    }
}
