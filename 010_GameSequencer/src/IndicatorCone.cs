/*
 * Animates a cone-shaped indicator that grows when enabled, then shrinks and hides itself when
 * disabled. One timer drives the cone's opening angle and length through animation curves. Each
 * frame, Update reshapes the mesh by vertex colour, passes the angle's cosine to the cap material,
 * and passes the position to a per-instance grid decal material. Awake must run first, because it
 * creates the mesh wrapper and the material copies that Update writes to.
 */
using Unity.Mathematics;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class IndicatorCone : MonoBehaviour
{
    [SerializeField] private MeshRenderer _sphereCapRenderer;
    [SerializeField] private Mesh referenceMesh;
    [SerializeField] private Material mat;
    [SerializeField] private AnimationCurve _lenghtCurve;
    [SerializeField] private AnimationCurve _amountCurve;
    
    [SerializeField] private float innerSize = 0.2f;
    [SerializeField] private float targetConeAmount = 1f;
    [SerializeField] private float targetConeLength = 1f;

    [SerializeField] private Decal _gridDecal;

    private static readonly int ShaderID_ConeCut = Shader.PropertyToID("_ConeCut");
    private static readonly int ShaderIdSize = Shader.PropertyToID("_SphereSize");
    private static readonly int ShaderIdWorldOffset = Shader.PropertyToID("_WorldOffset");
   
    private MeshRenderer _renderer;
    private MeshFilter _meshFilter;
    private Material _instancedMat;
    
    private ModifyMeshIndicator _refMeshMod;
    
    private float _currentConeAmount;
    private float _currentConeLenght;

    /// <summary>
    /// Only a switch from disabled to enabled reactivates the object and restarts the grow
    /// animation from zero. Disabling just clears the flag, and Update then shrinks and hides the
    /// object.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        if (_isEnabled != enabled & enabled)
        {
            gameObject.SetActive(true);
            _enabledTimer = 0;
        }
        _isEnabled = enabled;
    }

    public void SetLength(float length)
    {
        targetConeLength = length;
    }
    
    public void SetConeAmount(float amount)
    {
        targetConeAmount = amount;
    }
    
    
    private void Awake()
    {
        _refMeshMod = new ModifyMeshIndicator(referenceMesh);
        _meshFilter = GetComponent<MeshFilter>();
        _meshFilter.sharedMesh = _refMeshMod.Mesh;
        _renderer = GetComponent<MeshRenderer>();
        _renderer.sharedMaterial = mat;
        // Renderer.material returns a per-renderer copy, so _ConeCut changes only this cone's cap.
        _instancedMat = _sphereCapRenderer.material;
        // The decal material is cloned so each indicator can hold its own world offset.
        _gridDecal.m_Material = Instantiate(_gridDecal.m_Material);
    }

    private bool _isEnabled;
    private float _enabledTimer;
    private void Update()
    {
        // Opening takes 0.25 s at rate 4, and closing takes about 0.17 s at rate 6.
        _enabledTimer += _isEnabled ? Time.deltaTime * 4f : -Time.deltaTime * 6f;
        _enabledTimer = Mathf.Clamp01(_enabledTimer);
        
        _currentConeAmount = Mathf.LerpUnclamped(0, targetConeAmount, _amountCurve.Evaluate(_enabledTimer));
        _currentConeLenght = Mathf.LerpUnclamped(0.01f,targetConeLength, _lenghtCurve.Evaluate(_enabledTimer));
        
        float sinx = math.sin(_currentConeAmount);
        float cosy = math.cos(_currentConeAmount);
        // The dot product with (0,1) keeps only the cosine: an angle of 0 gives 1, and π/2 gives
        // 0.
        float x = math.dot(new float2(sinx ,cosy),new float2(0,1));
        _instancedMat.SetFloat(ShaderID_ConeCut, x);

        _sphereCapRenderer.transform.localScale = new float3(_currentConeLenght);
        
        _refMeshMod?.Update((data, reference) =>
        {
            for (var i = 0; i < reference.verts.Length; i++)
            {
                var vert = reference.verts[i];
                
                //Blue
                if (reference.color[i].b > 0.5f)
                {
                    // Blue vertices are scaled by the sine, shifted along z by the cosine, then
                    // scaled by the length. At angle 0, every blue vertex lands on (0, 0, length).
                    data.verts[i] = vert * sinx;
                    
                    data.verts[i].z += cosy;

                    data.verts[i] *= _currentConeLenght;
                }
                //Red
                else if (reference.color[i].r > 0.5f)
                {
                    // Red vertices are scaled by twice innerSize, so an innerSize of 0.2 gives
                    // 0.4.
                    data.verts[i] = vert * (innerSize *2f);
                }
                
            }
        });
        
        _gridDecal.m_Material.SetVector(ShaderIdWorldOffset, transform.position);

        // Deactivating the object also stops Update, so it stays hidden until SetEnabled(true)
        // reactivates it.
        if (!_isEnabled && _enabledTimer < float.Epsilon)
        {
            gameObject.SetActive(false);
        }
    }
}
