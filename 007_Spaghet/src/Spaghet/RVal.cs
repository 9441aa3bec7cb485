/*
 * Port value whose Index selects an output slot. The implicit int conversion lets port fields be
 * declared as = 0.
 */
namespace Spaghet
{
    public class RVal
    {
        public int Index;

        public static implicit operator RVal(int index)
        {
            return new RVal {Index = index};
        }
    }
}
