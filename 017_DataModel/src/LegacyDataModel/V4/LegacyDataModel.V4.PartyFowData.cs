using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace LegacyDataModel.V4
{
    /// <summary>
    /// Data about which parts of a zone a party has seen. Implemented as a bitmask, where each bit has the
    /// information about one of the 16x16x16 cells in the zone. That is 16^3/8=512 bytes, which is 256 UInt16 elements.
    /// </summary>
    public class PartyFowData
    {
        /// <summary>
        /// 16 cubed gives 4096 cells, 512 bytes, 256 ushorts, so the mask always holds 256
        /// elements.
        /// </summary>
        private const int SIDE_LENGTH = 16;
        private const int CELL_COUNT = SIDE_LENGTH * SIDE_LENGTH * SIDE_LENGTH;

        private const int MASK_BYTE_SIZE = CELL_COUNT / 8;

        private const int MASK_USHORT_ARRAY_LENGTH = MASK_BYTE_SIZE / sizeof(ushort);

        private NativeArray<ushort> _mask;

        public PartyFowData()
        {

            // I want 4096 bits, no indexing into individual bits though, so I want it to be UInt16
            // 4096/16 = 256
            _mask = new NativeArray<ushort>(MASK_USHORT_ARRAY_LENGTH, Allocator.Persistent);
        }

        public void Dispose()
        {
            // IsCreated guard plus resetting to default makes a second Dispose harmless.
            if (_mask.IsCreated)
            {
                _mask.Dispose();
            }
            _mask = default;
        }
    }
}
