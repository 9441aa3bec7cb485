/*
 * Data format tags where 0 is INVALID, so default(Format) names no real format.
 */
namespace BounceData
{
    public enum Format
    {
        INVALID = 0,

        CreatureMod0 = 1,
        CreatureMod1 = 2,
        CreatureMod2 = 3,
        CreatureMod3 = 4,
    }
}
