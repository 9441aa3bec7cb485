/// <summary>
/// Pairs a cutscene camera state with an IsFallback flag that callers set.
/// </summary>
public class BoardDestination
{
    public CutsceneData CameraState;
    
    public bool IsFallback;
}
