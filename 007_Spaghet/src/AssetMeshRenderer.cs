/*
 * Copies the mesh, material, layer and shadow mode of a Unity MeshRenderer into a serializable
 * record, and checks whether another renderer uses the same material and mesh. The constructor and
 * BatchableWith resolve the mesh the same way: a replacement mesh if one is given, else the shared
 * mesh of the MeshFilter on the renderer's object.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class AssetMeshRenderer
{
    [SerializeField]
    public Mesh                Mesh;
    [SerializeField]
    public Mesh                OccluderMesh;
    [SerializeField]
    public int                 SubMeshIndex;
    [SerializeField]
    public Material            Material;
    [SerializeField]
    public int                 Layer;
    [SerializeField]
    public ShadowCastingMode   CastShadows;
    [SerializeField]
    public bool                ReceiveShadows;
    [SerializeField]
    public Material            ShadowMaterial;

    public AssetMeshRenderer( MeshRenderer renderer, Mesh replacementMesh = null )
    {
        Mesh           = replacementMesh ?? renderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
        // Stays null when the renderer has no IAltMeshProvider component.
        OccluderMesh   = renderer.GetComponent<IAltMeshProvider>()?.GetAltMesh();
        SubMeshIndex   = 0;
        Material       = renderer.sharedMaterial;
        Layer          = renderer.gameObject.layer;
        CastShadows    = renderer.shadowCastingMode;
        // Both values are fixed here and not read from the renderer; ShadowMaterial is left unset.
        ReceiveShadows = true;
    }

    public bool BatchableWith( MeshRenderer b, Mesh replacementMesh = null )
    {
        // Compares only material and mesh, by reference, so differing layer or shadow settings
        // still count as batchable.
        return Material == b.sharedMaterial
               && Mesh == (replacementMesh ?? b.GetComponent<MeshFilter>()?.sharedMesh);
    }
}
