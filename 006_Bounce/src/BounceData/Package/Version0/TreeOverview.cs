using System;
using System.Runtime.InteropServices;
using System.Text;
using Bounce.Unmanaged;
using BounceData.Package.Version0;
using Unity.Collections;
using UnityEngine.Assertions;

namespace BounceData.Package.Version0
{
	/// <summary>
	/// Entry in the index of a DataPackage file: the chunk holding the data, the chunk holding its path
	/// and two third-party ids. 48 bytes, padded to 16 byte boundaries.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 48)]
	internal readonly struct IndexEntry
	{
		/// <summary>
		/// These offsets and the 48 byte size are the stored layout, so moving or resizing a field
		/// breaks reading existing package files.
		/// </summary>
		[FieldOffset(0)]
		public readonly ChunkLocator ChunkLocator;

		/// <summary>
		/// The chunk holding the path string
		/// </summary>
		[FieldOffset(8)]
		public readonly PathLocator PathLocator;

		/// <summary>
		/// Each NGuid gets 16 bytes: bytes 16 to 31 and 32 to 47.
		/// </summary>
		[FieldOffset(16)]
		public readonly NGuid ThirdPartyId0;

		[FieldOffset(32)]
		public readonly NGuid ThirdPartyId1;

		public IndexEntry(ChunkLocator chunkLocator, PathLocator pathLocator, NGuid thirdPartyId0, NGuid thirdPartyId1)
		{
			ChunkLocator = chunkLocator;
			PathLocator = pathLocator;
			ThirdPartyId0 = thirdPartyId0;
			ThirdPartyId1 = thirdPartyId1;
		}
	}

	/// <summary>
	/// Both values are byte counts from the start of the file data, held as int.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	internal readonly struct ChunkLocator
	{
		[FieldOffset(0)]
		public readonly int ByteOffset;
		[FieldOffset(4)]
		public readonly int ByteLength;

		public ChunkLocator(int byteOffset, int byteLength)
		{
			ByteOffset = byteOffset;
			ByteLength = byteLength;
		}
	}

	[StructLayout(LayoutKind.Explicit, Size = 8)]
	internal readonly struct PathLocator
	{
		[FieldOffset(0)]
		public readonly ChunkLocator ChunkLocator;

		// Don't modify
		/// <summary>
		/// Decodes a path locator out into a string
		/// </summary>
		public string GetPathString(ReadOnlySpan<byte> fileData)
		{
			// Slice throws if the offset or length fall outside fileData. The bytes are read as
			// UTF-16 little-endian, so ByteLength should be even.
			var theString = fileData.Slice(ChunkLocator.ByteOffset, ChunkLocator.ByteLength);
			return System.Text.Encoding.Unicode.GetString(theString);
		}
	}
}
