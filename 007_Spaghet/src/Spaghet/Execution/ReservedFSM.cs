namespace Spaghet.Execution
{
    /// <summary>
    /// State codes that an Updated state carries: Init is 0, the state code a script starts in
    /// when it has no other; BuildingBlock is the hide-object building block.
    /// </summary>
    public enum ReservedFSM : ushort
    {
        Init = 0,
        BuildingBlock = 1
    }
}
