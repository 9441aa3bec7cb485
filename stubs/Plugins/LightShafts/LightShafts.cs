// Stand-in for LightShafts (a volumetric light-shaft plug-in): a component naming the cameras it draws for; plain, nothing is drawn.
using UnityEngine;

public class LightShafts : MonoBehaviour
{
    public Camera[] m_Cameras;
}
