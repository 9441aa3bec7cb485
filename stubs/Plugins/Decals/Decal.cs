// Stand-in for Decal (a decal-projector plug-in): a component holding the material it projects; plain, nothing is drawn.
using UnityEngine;

public class Decal : MonoBehaviour
{
    public Material m_Material;
}
