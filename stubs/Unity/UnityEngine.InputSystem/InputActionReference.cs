// Stand-in for InputActionReference (Input System package): a serialized reference to an action, plain; a blank one (no asset is written) refers to an unbound button action of its own.
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        private InputAction m_Action;

        public InputAction action => m_Action ??= new InputAction(name, InputActionType.Button);
    }
}
