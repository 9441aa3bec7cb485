// Stand-in for Vector2Control (Input System package): a two-axis control of a stand-in device (a position, a delta, a scroll); keeps the value it was last given.
namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
        internal override float Magnitude => m_Value.magnitude;
    }
}
