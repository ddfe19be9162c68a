// Stand-in for Unity's UnityEngine.Assertions.Assert: a failed assertion is logged, as in Unity.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed. " + message); }
        public static void IsNotNull(object value, string message = null) => IsTrue(value != null && !(value is Object o && o == null), message);
    }
}
