// Stand-in for Graphic (Unity UI package): base of drawn UI elements, plain; draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
    }
}
