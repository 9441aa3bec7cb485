/// <summary>
/// Implemented by types that set themselves up from an ActionTimeline.
/// </summary>
public interface ISetupActionTimeline
{
    void Setup(ActionTimeline actionTimeline);
}
