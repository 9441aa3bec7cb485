/*
 * Fixed eight-byte rectangle inside a texture atlas, made of four 16-bit edges and sizes. The
 * WHOLE_IMAGE value, with all four fields at ushort.MaxValue, marks the whole image, and equality
 * compares all four fields. Hashing reads the whole struct as one 64-bit value.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace TaleSpire.ContentManagement {
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	public readonly partial struct AtlasRegion : IEquatable<AtlasRegion> {
		/// <summary>
		/// IndicatesWholeImage compares against this value, so a real region of 65535 by 65535 at
		/// (65535, 65535) would read as the whole image too.
		/// </summary>
		public static AtlasRegion WHOLE_IMAGE = new AtlasRegion(ushort.MaxValue, ushort.MaxValue, ushort.MaxValue, ushort.MaxValue);
		
		public readonly ushort Left;
		public readonly ushort Bottom;
		public readonly ushort Width;
		public readonly ushort Height;

		public bool IndicatesWholeImage => Equals(WHOLE_IMAGE);

		public AtlasRegion(ushort left, ushort bottom, ushort width, ushort height) {
			Left = left;
			Bottom = bottom;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The raw values are passed as they stand, so WHOLE_IMAGE turns into a Rect of 65535s
		/// rather than real image bounds.
		/// </summary>
		public Rect ToRect() => new Rect(Left, Bottom, Width, Height);

		public bool Equals(AtlasRegion other) => Left == other.Left && Bottom == other.Bottom && Width == other.Width && Height == other.Height;

		public override unsafe int GetHashCode() {
			fixed (AtlasRegion* ptr = &this) {
				// Four ushorts fill exactly the 8 bytes set by StructLayout, so one long holds
				// every field, and equal regions give equal hashes.
				return (*(long*) ptr).GetHashCode();
			}
		}
	}
}
