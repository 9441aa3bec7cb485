using System;

[Flags]
public enum DbContentKind : uint
{
    Tile   = 1u << 0,
    Prop   = 1u << 1,
    Creature  = 1u << 2,
    /// <summary>
    /// Bit 3 is not used; Slab is bit 4.
    /// </summary>
    Slab    = 1 << 4,

    /// <summary>
    /// All bits set, so it overlaps every real kind instead of being zero.
    /// </summary>
    None    = uint.MaxValue // <- for internal use/ if you want to get NO types ARE correct
}
