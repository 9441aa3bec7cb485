/*
 * Holds an ordered list of menu entries and packs them into one builder-allocated array. Each
 * packed slot matches the entry at the same list position, and token overrides are applied to a
 * copy of each entry before it is packed.
 */
using System.Collections.Generic;
using BSR;
using Bounce.Unmanaged;
using Unity.Collections;

namespace BrDataFormat
{
	[System.Serializable]
	public class Menu
	{
		public struct Packed
		{
			public Array<MenuEntry.Packed> Entries;
		}

		public List<MenuEntry> Entries = new List<MenuEntry>();

		public void Pack<V>(ref Builder<V> builder, ref Packed packed, Dictionary<string, string> tokenOverrides, in Bounce.Unmanaged.NativeIdGeneratorInt64 idGen) where V : unmanaged
		{
			int count = Entries.Count;
			NativeArray<MenuEntry.Packed> entries = builder.Allocate(ref packed.Entries, count);
			for(int n = 0; n < count; ++n)
				Entries[n].ApplyStringOverrides(tokenOverrides).Pack(ref builder, ref entries.ElementRef(n), idGen);
		}
	}
}
