/*
 * Byte-sized mode with three values: AssetLocal 0, Local 1, Global 2.
 */
namespace Spaghet
{
    public enum RandomUpdateMode : byte
    {
        AssetLocal,
        Local,
        Global
    }
}
