using UnityEngine;

public class CreatureEmoteMeshItem : FactoryItemBehaviour
{
    [SerializeField] private MeshFilter meshFilter;
    [SerializeField] private MeshRenderer meshRenderer;

    public Mesh sharedMesh;
    public Material sharedMaterial;

    public void SetMaterial(Material mat)
    {
        meshRenderer.sharedMaterial = mat;
    }

    public void Setup(Mesh mesh, Material material)
    {
        sharedMaterial = material;
        sharedMesh = mesh;
        // Assigning .mesh rather than .sharedMesh makes the filter use its own instance copy.
        meshFilter.mesh = sharedMesh;
    }
}
