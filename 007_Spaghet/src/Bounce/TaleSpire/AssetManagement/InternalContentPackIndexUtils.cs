namespace Bounce.TaleSpire.AssetManagement
{
    public static class InternalContentPackIndexUtils
    {
        public enum ReadRootResultStates 
        {
            /// <summary>
            /// Callers may test success by comparing to zero.
            /// </summary>
            Success = 0, // Note: this MUST be 0!!!
            FileNotFound = 1,
            MagicHexError = 2,
            IndexVersionError = 3,
            ReadError = 4,
        }
    }
}
