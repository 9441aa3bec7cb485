// Stand-in for InputSystemUIInputModule (Input System package): feeds the UI from the input actions, plain; it sends no UI events.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour
    {
    }
}
