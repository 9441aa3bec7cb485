/*
 * Packs a position into one 64-bit value at hundredth-unit precision, using eighteen bits per
 * axis, and fills the top ten bits with caller-supplied extra bits.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;

namespace DataModel
{
    public readonly struct Pos54Bits10
    {
        private const int BITS_PER_COMPONENT = 18;
        private const int ENCODED_POSITION_MAX_VALUE = (1 << BITS_PER_COMPONENT) - 1;
        private const int Y_BITS_OFFSET = BITS_PER_COMPONENT;
        private const int Z_BITS_OFFSET = BITS_PER_COMPONENT + BITS_PER_COMPONENT;
        private const int EXTRA_BITS_OFFSET = BITS_PER_COMPONENT * 3;

        private readonly ulong _encoded;

        public float3 Origin => UnpackPos();

        /// <summary>
        /// Only ten bits lie above bit 54, so this never exceeds 1023.
        /// </summary>
        public ushort AdditionBits => (ushort)(_encoded >> EXTRA_BITS_OFFSET);

        private Pos54Bits10(ulong encoded)
        {
            _encoded = encoded;
        }

        public static Pos54Bits10 Create(float3 pos, ushort tenBits)
        {
            // Each axis is scaled by 100, rounded and masked to 18 bits, giving a range of 0 to
            // 2621.43. Negative or larger values wrap, so -0.01 decodes as 2621.43, and 1.234
            // becomes 123 and decodes as 1.23.
            int3 asInt3 = (int3)(math.round(pos * 100)) & ENCODED_POSITION_MAX_VALUE;

            return new Pos54Bits10(
                ((ulong)asInt3.x)
                | ((ulong)asInt3.y << Y_BITS_OFFSET)
                | ((ulong)asInt3.z << Z_BITS_OFFSET)
                | ((ulong)tenBits << EXTRA_BITS_OFFSET));
        }

        /// <summary>
        /// Decodes each axis as an unsigned 18-bit value divided by 100, so results are never
        /// negative.
        /// </summary>
        public float3 UnpackPos()
        {
            return (float3)(new int3(
                 (int)(_encoded & ENCODED_POSITION_MAX_VALUE),
                 (int)((_encoded >> Y_BITS_OFFSET) & ENCODED_POSITION_MAX_VALUE),
                 (int)((_encoded >> Z_BITS_OFFSET) & ENCODED_POSITION_MAX_VALUE))) / 100;
        }
    }
}
