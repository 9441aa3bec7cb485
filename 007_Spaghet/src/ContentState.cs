/// <summary>
/// Content state stored as an int: Normal 0, Hidden 1, Deprecated 2.
/// </summary>
public enum ContentState : int
{
    Normal = 0,
    Hidden = 1,
    Deprecated = 2,
}
