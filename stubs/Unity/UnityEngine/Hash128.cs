// Stand-in for UnityEngine.Hash128 (engine core): a 128-bit hash value kept as two words.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128
    {
        ulong u64_0;
        ulong u64_1;
    }
}
