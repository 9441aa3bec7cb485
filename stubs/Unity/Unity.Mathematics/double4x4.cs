// Stand-in for double4x4 (Unity.Mathematics): a column-major 4x4 double matrix; the project names the type but calls none of its members.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct double4x4 {
        public double4 c0, c1, c2, c3;
    }
}
