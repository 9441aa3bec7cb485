using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The shape a Ruler measures with. Init says how many handles it has; the ruler then starts
/// each handle in turn, samples a value for it every frame and hands that value back through
/// SetHandle until a click moves on to the next handle, finishes or cancels.
/// </summary>
public abstract class RulerIndicator : MonoBehaviour
{
    /// <summary>
    /// Returns the number of handles.
    /// </summary>
    public abstract int Init();

    /// <summary>
    /// Called by the ruler when the handle at index starts to follow the pointer.
    /// </summary>
    public void StartSetHandle(int index)
    {
        StartingSetHandle(index);
    }

    protected abstract void StartingSetHandle(int index);

    public abstract float3 SampleForHandle(int index);

    public abstract Ruler.ClickResponse OnClick(int index, int buttonId);

    public abstract void SetHandle(int index, float3 value);

    /// <summary>
    /// Index of the handle under the ray, -1 for none.
    /// </summary>
    public abstract int HandleGizmoHover(Ray cameraRay);
}
