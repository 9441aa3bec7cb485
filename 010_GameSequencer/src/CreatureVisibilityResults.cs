/// <summary>
/// Immutable pair of a view map reference and a line-of-sight result; Deconstruct lets callers
/// unpack it with tuple syntax, as in var (viewMap, lineOfSight) = results.
/// </summary>
public readonly struct CreatureVisibilityResults
{
    public readonly ViewPointManager.ViewMapRef ViewMapRef;
    public readonly LineOfSightManager.LineOfSightResult LineOfSightResult;

    public CreatureVisibilityResults(ViewPointManager.ViewMapRef viewMapRef, LineOfSightManager.LineOfSightResult lineOfSightResult)
    {
        ViewMapRef = viewMapRef;
        LineOfSightResult = lineOfSightResult;
    }

    public void Deconstruct(out ViewPointManager.ViewMapRef viewMapRef, out LineOfSightManager.LineOfSightResult lineOfSightResult)
    {
        viewMapRef = ViewMapRef;
        lineOfSightResult = LineOfSightResult;
    }
}
