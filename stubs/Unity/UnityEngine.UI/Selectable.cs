// Stand-in for Selectable (Unity UI package): base of interactive UI controls, plain.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
    }
}
