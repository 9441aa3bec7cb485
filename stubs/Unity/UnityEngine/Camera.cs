// Stand-in for UnityEngine.Camera (engine core): renders nothing (Render calls its object's OnRenderImage); keeps its values and computes its
// projection and view matrices and the point and ray conversions from them. It draws over its rect of
// the screen (Screen.width x Screen.height) or of its target texture.
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>Called before any camera renders; the stand-in renders nothing, so it is never raised.</summary>
        public static CameraCallback onPreRender;

        float m_Aspect = -1f;
        Matrix4x4? m_ProjectionMatrix;

        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public bool allowHDR { get; set; } = true;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public float orthographicSize { get; set; } = 5f;
        public CameraType cameraType { get; set; } = CameraType.Game;

        /// <summary>Where on the screen (or target texture) the camera draws, in 0..1.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => Mathf.RoundToInt(PixelRect().width);
        public int pixelHeight => Mathf.RoundToInt(PixelRect().height);

        /// <summary>The rect in pixels of the target texture, or else of the screen.</summary>
        Rect PixelRect()
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width;
            float h = targetTexture != null ? targetTexture.height : Screen.height;
            Rect r = rect;
            return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
        }

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight;
            set => m_Aspect = value;
        }

        /// <summary>The first enabled camera in the scene tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.SceneObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        /// <summary>From fieldOfView (or orthographicSize), aspect and the clip planes, unless set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_ProjectionMatrix.HasValue) return m_ProjectionMatrix.Value;
                if (orthographic)
                    return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set => m_ProjectionMatrix = value;
        }

        /// <summary>World to camera space; camera space looks down negative z.</summary>
        public Matrix4x4 worldToCameraMatrix
            => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        /// <summary>Viewport x and y in 0..1, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Matrix4x4 view = worldToCameraMatrix;
            Vector3 cameraSpace = view.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(cameraSpace.x, cameraSpace.y, cameraSpace.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cameraSpace.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = PixelRect();
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = PixelRect();
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>From the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Matrix4x4 clipToWorld = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 near = clipToWorld.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = clipToWorld.MultiplyPoint(new Vector3(x, y, 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        /// <summary>Renders nothing; the scripts on the camera's object get OnRenderImage, as after a render, with the
        /// frame (a blank texture of the camera's size) and the target texture (null: the screen).</summary>
        public void Render()
        {
            var source = new RenderTexture(pixelWidth, pixelHeight, 24);
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
                script.GetType().GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                    null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null)?.Invoke(script, new object[] { source, targetTexture });
        }

        public void SetReplacementShader(Shader shader, string replacementTag) { }

        readonly System.Collections.Generic.List<(Rendering.CameraEvent, Rendering.CommandBuffer)> m_CommandBuffers = new System.Collections.Generic.List<(Rendering.CameraEvent, Rendering.CommandBuffer)>();

        /// <summary>Renders nothing (the stand-in draws nothing); true, as for a supported target.</summary>
        public bool RenderToCubemap(RenderTexture cubemap) => true;

        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) => true;

        /// <summary>Command buffers are kept per event; the stand-in runs none of them.</summary>
        public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) => m_CommandBuffers.Add((evt, buffer));

        public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) => m_CommandBuffers.RemoveAll(e => e.Item1 == evt && e.Item2 == buffer);
    }
}
