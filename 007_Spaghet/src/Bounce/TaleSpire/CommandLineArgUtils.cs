/*
 * Finds a command-line key and returns the argument that follows it, reporting whether the key is
 * absent or has no following value.
 */
using System;

namespace Bounce.TaleSpire
{
    public static class CommandLineArgUtils
    {
        public static TryGetResult TryGetValue(string[] commandLineArgs, string key, out string value)
        {
            // Only the first exact match counts; for example, ["-port","80"] with key "-port"
            // gives index 0 and value "80".
            var index = Array.IndexOf(commandLineArgs, key);
            if (index == -1)
            {
                value = null;
                return TryGetResult.KeyMissing;
            }

            // The key is the last element, so no value follows.
            if (commandLineArgs.Length == index + 1)
            {
                value = null;
                return TryGetResult.ValueOutOfBounds;
            }

            value = commandLineArgs[index + 1];
            return TryGetResult.Succeeded;
        }

        public enum TryGetResult
        {
            ValueOutOfBounds,
            KeyMissing,
            Succeeded
        }
    }
}
