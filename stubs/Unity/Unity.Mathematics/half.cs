// Stand-in for half (Unity.Mathematics): a 16-bit IEEE half-precision float, converted with System.Half.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct half {
        public ushort value;

        public half(float v) { value = BitConverter.HalfToUInt16Bits((Half)v); }

        public static implicit operator float(half d) => (float)BitConverter.UInt16BitsToHalf(d.value);

        public override string ToString() => ((float)this).ToString();
    }
}
