// Stand-in for Random (Unity.Mathematics): the seeded random number generator; the parts only name it in using aliases and call none of its members, so it holds nothing.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct Random {
    }
}
