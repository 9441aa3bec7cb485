/*
 * Draws every child of _sceneObjsRoot as a cube into a 1024x768 HDR texture, limited by a scissor
 * rectangle that follows the mouse. A command buffer attached before lighting is cleared and
 * re-recorded each frame.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

public class ScissorRectTestComponent : MonoBehaviour 
{
    private Camera _camera;
    private CommandBuffer _commandBuffer;

    [SerializeField]
    public RenderTexture _renderTexture;

    private Mesh _mesh;

    private Material _mat;

    [SerializeField]
    private Transform _sceneObjsRoot;

    // Update is called once per frame
    void Update()
    {
        // Each missing resource is created on its own frame and the frame ends there, so drawing
        // starts on the fifth Update.
        if (_camera == null)
        {
            _camera = GetComponent<Camera>();
            return;
        }

        if (_commandBuffer == null)
        {
            _commandBuffer = new CommandBuffer()
            {
                name = "ScissorTime"
            };
            _camera.AddCommandBuffer(CameraEvent.BeforeLighting, _commandBuffer);
            return;
        }

        if (_renderTexture == null)
        {
            _renderTexture = new RenderTexture(1024, 768, 24, DefaultFormat.HDR);
            return;
        }

        if (_mesh == null)
        {
            // A primitive cube is created only to borrow its mesh and material, then hidden.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _mesh = go.GetComponent<MeshFilter>().sharedMesh;
            _mat = go.GetComponent<MeshRenderer>().sharedMaterial;
            go.SetActive(false);
            return;
        }

        _commandBuffer.Clear();

        Vector3 sp = _camera.ScreenToViewportPoint(Input.mousePosition);
        // The mouse position becomes pixels in the texture: viewport (0.5, 0.5) maps to (512,
        // 384), giving a scissor rect from (472, 344) to (552, 424).
        sp.Scale(new Vector3(1024, 768, 0));
        Unity.Mathematics.float2 mp = ((Unity.Mathematics.float3)sp).xy;

        Unity.Mathematics.float2 xy0 = mp + new Unity.Mathematics.float2(40, 40);
        Unity.Mathematics.float2 xy1 = mp - new Unity.Mathematics.float2(40, 40);
        _commandBuffer.SetRenderTarget(_renderTexture);
        _commandBuffer.ClearRenderTarget(true, true, Color.black);
        _commandBuffer.SetViewport(new Rect(Vector2.zero, new Vector2(1024, 768)));
        _commandBuffer.EnableScissorRect(Rect.MinMaxRect(xy1.x, xy1.y, xy0.x, xy0.y));
        {
            int numChildren = _sceneObjsRoot.childCount;
            for (int i = 0; i < numChildren; i++)
            {
                var child = _sceneObjsRoot.GetChild(i);
                // Each child is drawn with the cube mesh at its world transform, whatever its own
                // mesh is.
                _commandBuffer.DrawMesh(_mesh, child.localToWorldMatrix, _mat);
            }
        }
    }
}
