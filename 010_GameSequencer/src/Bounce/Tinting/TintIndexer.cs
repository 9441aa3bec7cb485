/*
 * Plain value type holding an NGuid and five private ints, copied whole on assignment.
 */
using Bounce.Unmanaged;

namespace Bounce.Tinting
{
    public struct TintIndexer
    {
        private NGuid guid;
        private int skin;
        private int primary;
        private int secondary;
        private int firstAccent;
        private int secondaryAccent;
    }
}
