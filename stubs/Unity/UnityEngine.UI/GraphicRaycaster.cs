// Stand-in for GraphicRaycaster (Unity UI package): finds the UI graphics under the pointer, plain; nothing is drawn, so it finds none.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
