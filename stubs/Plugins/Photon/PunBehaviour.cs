// Stand-in for Photon.PunBehaviour (Photon PUN): plain, a MonoBehaviour base for networked behaviours.
namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
