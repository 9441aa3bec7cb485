/*
 * A zone holds its coordinate, its inactive asset data, a persistent layout id generator and an
 * optional state machine manager. Deserialization reads, in order: the coordinate, the next layout
 * id, the layout count with the layouts, a null flag, and the manager data. ZoneCode interleaves
 * the bits of three shorts into a 48-bit Z-order code and decodes it back. GetNonCollidingCode
 * puts an id above bit 47, so a nonzero id never equals a coordinate code.
 */
using System.Diagnostics;
using Spaghet.Legacy.Beta;
using static BrSerialize;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Jobs;
using UnityEngine;
using static Bounce.Mathematics.Extensions;

namespace LegacyDataModel.Beta
{
	[DebuggerDisplay("Coord = {Coord}")]
	public class Zone : System.IDisposable
	{
		private const float SIDE_LENGTH = 16;

		public readonly short3 Coord;

		public InactiveAssetData InactiveSet;

		public NativeIdGeneratorInt64 LayoutIdGenerator;

		// only valid for persisted zones, not for non-persistent boards like character sheets
		public StateMachineManager StateMachineManagerOrNull;


		private Zone(short3 coord)
		{
			Coord = coord;
			// The corner is the coordinate times 16, so coord (1, 0, -2) gives (16, 0, -32).
			float3 corner = new float3(coord.x * SIDE_LENGTH, coord.y * SIDE_LENGTH, coord.z * SIDE_LENGTH);
			var bounds = new Bounds();
			bounds.SetMinMax(corner, corner + new float3(SIDE_LENGTH));
		}

		public void Dispose()
		{
			InactiveSet.Dispose();
			LayoutIdGenerator.Dispose();
			StateMachineManagerOrNull?.Dispose();
		}

		public static JobHandle DeserializeForPersistence(Reader reader, out Zone zone)
		{
			// This read order must match the order the data was written in; any shift misreads
			// every later field.
			reader.Read<short3>(out var coord);
			reader.Read<long>(out var nextLayoutId);
			zone = new Zone(coord);

			zone.LayoutIdGenerator = new NativeIdGeneratorInt64(nextLayoutId, Allocator.Persistent);

			reader.Read<uint>(out var layoutCount);
			var inactiveAssetsDeserializeHandle = InactiveAssetData.DeserializeForPersistence(reader, layoutCount, out zone.InactiveSet);

			// A true flag means no manager was written and the field stays null.
			reader.Read<bool>(out var stateMachineManagerIsNull);

			if (!stateMachineManagerIsNull)
			{
				StateMachineManager.Deserialize(reader, ref zone.StateMachineManagerOrNull);
			}

			// The manager is read synchronously. Only the inactive-asset work is pending on this
			// handle, which must complete before InactiveSet is used.
			return inactiveAssetsDeserializeHandle;
		}
	}

	public static class ZoneCode
	{
		public static ulong Encode(short3 v)
		{
			return Encode(v.x, v.y, v.z);
		}

		public static ulong Encode(short vx, short vy, short vz)
		{
			// Subtracting short.MinValue maps -32768..32767 onto 0..65535 and keeps their order;
			// for example -1 becomes 32767 and 0 becomes 32768.
			var x = (ushort)(vx - short.MinValue);
			var y = (ushort)(vy - short.MinValue);
			var z = (ushort)(vz - short.MinValue);
			ulong result = 0;
			// z bits land at positions 2, 5, 8…, y bits at 1, 4, 7… and x bits at 0, 3, 6…, so
			// three 16-bit values fill the low 48 bits.
			result += Part1By2(z) << 2;
			result += Part1By2(y) << 1;
			result += Part1By2(x);

			return result;
		}

		public static short3 Decode(ulong code)
		{
			var x = Compact1By2(code);
			var y = Compact1By2(code >> 1);
			var z = Compact1By2(code >> 2);
			// Adding short.MinValue undoes the offset, so 32768 decodes back to 0.
			var dx = (short)(x + short.MinValue);
			var dy = (short)(y + short.MinValue);
			var dz = (short)(z + short.MinValue);
			return new short3(dx, dy, dz);
		}

		public static ulong GetNonCollidingCode(ushort id)
		{
			// Coordinate codes use only bits 0..47, so shifting the id by 48 keeps it clear of
			// every one of them.
			return ((ulong)id) << 48;
		}


		// "Insert" two 0 bits after each of the 16 low bits of x
		private static ulong Part1By2(ushort x)
		{
			ulong x64 = x;
			// Each step splits the bits into smaller groups spaced further apart. Example: 3
			// (binary 11) becomes 9 (binary 1001), with bits at positions 0 and 3.
			x64 = (x64 ^ (x64 << 16)) & 0x00FF0000FF0000FF;
			x64 = (x64 ^ (x64 << 8)) & 0x000F00F00F00F00F;
			x64 = (x64 ^ (x64 << 4)) & 0x00C30C30C30C30C3;
			x64 = (x64 ^ (x64 << 2)) & 0x0049249249249249;
			return x64;
		}


		// Inverse of Part1By2 - "delete" all interleaved 0 bits
		private static int Compact1By2(ulong x)
		{
			// Masking first keeps only every third bit. Example: 9 compacts back to 3, and the
			// result always fits in 16 bits.
			x &= 0x0049249249249249;
			x = (x ^ (x >> 2)) & 0x00C30C30C30C30C3;
			x = (x ^ (x >> 4)) & 0x000F00F00F00F00F;
			x = (x ^ (x >> 8)) & 0x00FF0000FF0000FF;
			x = (x ^ (x >> 16)) & 0xFFFF;
			return (int)x;
		}
	}
}
