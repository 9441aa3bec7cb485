/*
 * Holds the MiniZ native library file name as a const, usable in DllImport attributes.
 */
namespace NetMiniZ.Interop
{
    internal static class Libraries
    {
        internal const string MiniZ = "libminiz-2.2.0.dll";
    }
}
