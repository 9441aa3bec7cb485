/*
 * Random value kinds numbered like SpaghetType: Int 1, Float 2, Int3 3, Float3 4.
 */
namespace Spaghet
{
    public enum RandomValueType : byte
    {
        Float = 2,
        Int = 1,
        Float3 = 4,
        Int3 = 3
    }
}
