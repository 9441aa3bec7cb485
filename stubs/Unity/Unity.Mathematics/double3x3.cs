// Stand-in for double3x3 (Unity.Mathematics): a column-major 3x3 double matrix; the project names the type but calls none of its members.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct double3x3 {
        public double3 c0, c1, c2;
    }
}
