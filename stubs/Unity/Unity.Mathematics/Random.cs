// Stand-in for Random (Unity.Mathematics): the seeded random number generator's state; the project names the type but calls none of its members.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct Random {
    }
}
