/// <summary>
/// Implemented by containers that need a layout update call.
/// </summary>
public interface IUIContainerLayoutUpdate
{
    void LayoutUpdate();
}
