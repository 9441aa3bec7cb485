// Stand-in for UnityEngine.Assertions.Assert (engine core): a failed assertion is logged as an error, as the
// engine does by default.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) => IsTrue(condition, null);

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
                Debug.LogError("Assertion failed. Value was False\nExpected: True" + (message != null ? "\n" + message : ""));
        }
    }
}
