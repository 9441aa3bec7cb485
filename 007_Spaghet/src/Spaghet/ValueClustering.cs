/*
 * Byte-sized clustering choice: None 0, then x8, x16, x32 as 1 to 3.
 */
namespace Spaghet
{
    public enum ValueClustering : byte
    {
        None,
        x8,
        x16,
        x32
    }
}
