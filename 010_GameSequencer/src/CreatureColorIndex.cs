/// <summary>
/// Index of a colour in the creature colour palette, as the backend's Api4CreatureColors carries
/// it (a ushort).
/// </summary>
public readonly struct CreatureColorIndex
{
    public readonly ushort Index;

    public CreatureColorIndex(ushort index)
    {
        Index = index;
    }

}
