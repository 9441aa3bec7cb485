/*
 * Renders cutscene camera views into 150×100 thumbnails one at a time and caches them per cutscene
 * Guid in a static dictionary that every board change clears. RenderThumbnail answers from the
 * cache or queues a request. Update starts the Render coroutine for the next item, which switches
 * the active camera and applies the cutscene state. OnRenderImage then captures the frame, fills
 * the cache and calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bounce.Unmanaged;
using UnityEngine;
#nullable disable
public class ScreengrabThumbnail : MonoBehaviour
{
    private readonly Queue<ScreengrabThumbnail.GrabItem> _queue = new Queue<ScreengrabThumbnail.GrabItem>();
    [SerializeField]
    private Camera _camera;
    private RenderTexture _rt;
    private System.Action<Texture2D> renderThumbnailCallback;
    private static readonly Dictionary<NGuid, Texture2D> CutsceneLookup = new Dictionary<NGuid, Texture2D>();
    private CutsceneCameraRoot _cutsceneRoot;
    private ScreengrabThumbnail.GrabItem _currentItem;

    public Camera Camera => this._camera;

    private void OnEnable()
    {
        BoardSessionManager.OnCurrentBoardChanged -= new Action( this.OnBoardChanged );
        BoardSessionManager.OnCurrentBoardChanged += new Action( this.OnBoardChanged );
    }

    private void OnDisable() => BoardSessionManager.OnCurrentBoardChanged -= new Action( this.OnBoardChanged );

    private void OnBoardChanged() => ScreengrabThumbnail.CutsceneLookup.Clear();

    public void SetCutsceneRoot(
      Vector3 minZoomPos,
      Vector3 maxZoomPos,
      float minFov,
      float maxFov,
      AnimationCurve zoomCurve,
      ScreengrabThumbnail screenGrab )
    {
        // Only the first call creates the cutscene root. Render relies on it, so this must run
        // before any queued item is processed.
        if ( this._cutsceneRoot != null )
            return;
        this._cutsceneRoot = CutsceneCameraRoot.Create( minZoomPos, maxZoomPos, minFov, maxFov, zoomCurve, screenGrab );
    }

    public void RenderThumbnail( System.Action<Texture2D> callback, CutsceneData state )
    {
        // A Guid that is already present is answered at once from the cache. While its capture is
        // still pending, the stored value is the null placeholder added below, so that caller
        // receives null.
        if ( ScreengrabThumbnail.CutsceneLookup.ContainsKey( state.Guid ) )
        {
            System.Action<Texture2D> action = callback;
            if ( action == null )
                return;
            action( ScreengrabThumbnail.CutsceneLookup[ state.Guid ] );
        }
        else
        {
            this._queue.Enqueue( new ScreengrabThumbnail.GrabItem( state, callback ) );
            // Only the first request's callback is queued; the null entry marks the Guid as in
            // progress.
            ScreengrabThumbnail.CutsceneLookup.Add( state.Guid, null );
        }
    }

    private void Update()
    {
        // Only one item is in flight at a time: a new one starts only after the current one is
        // marked finished and then cleared here on a later frame.
        if ( this._queue.Count > 0 && this._currentItem == null )
        {
            this._currentItem = this._queue.Dequeue();
            this.StartCoroutine(this.Render());
        }
        if ( this._currentItem == null || !this._currentItem.IsFinished )
            return;
        this._currentItem = null;
    }

    private IEnumerator Render()
    {
        ActiveCameraManager.ActiveCamera = this._camera;
        this._cutsceneRoot.ApplyCutsceneCamState(this._currentItem.Data);
        // The state is rendered at the end of a frame and captured in OnRenderImage. The active
        // camera is restored one frame later.
        yield return new WaitForEndOfFrame();
        this._camera.Render();
        yield return new WaitForEndOfFrame();
        ActiveCameraManager.ActiveCamera = CameraController.GetCamera();
    }

    private void OnRenderImage( RenderTexture source, RenderTexture destination )
    {
        if ( this._rt == null )
            this._rt = new RenderTexture( 150, 100, 0 );
        // Ordinary frames without a pending item pass through without capture.
        if ( this._currentItem == null )
            return;
        // The source is scaled into the 150×100 target, which is made active just long enough for
        // ReadPixels; the previous target is restored at the end.
        Graphics.Blit( source, this._rt );
        Texture2D p1 = new Texture2D(150, 100, TextureFormat.RGB24, false, false);
        RenderTexture active = RenderTexture.active;
        RenderTexture.active = this._rt;
        p1.ReadPixels(new Rect(0.0f, 0.0f, this._rt.width, this._rt.height), 0, 0);
        p1.Apply(false, true);
        // The key can be gone if a board change cleared the cache during capture. In that case the
        // texture is not cached but is still passed to the callback.
        if ( ScreengrabThumbnail.CutsceneLookup.ContainsKey( this._currentItem.Data.Guid ) )
            ScreengrabThumbnail.CutsceneLookup[ this._currentItem.Data.Guid ] = p1;
        this._currentItem.CallBack?.Invoke( p1 );
        this._currentItem.SetAsFinished();
        Debug.Log( "Set as Finished :  " + this._currentItem.Data.Guid.ToString() );
        RenderTexture.active = active;
    }

    private class GrabItem
    {
        private System.Action<Texture2D> _callback;
        private CutsceneData _data;
        private bool _isFinished;

        public bool IsFinished => this._isFinished;

        public CutsceneData Data => this._data;

        public System.Action<Texture2D> CallBack => this._callback;

        public GrabItem( CutsceneData data, System.Action<Texture2D> callback )
        {
            this._data = data;
            this._callback = callback;
        }

        public void SetAsFinished() => this._isFinished = true;
    }
}
