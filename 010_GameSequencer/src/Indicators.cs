/*
 * Draws world-space gameplay indicators through a singleton component whose static methods forward
 * requests to painter objects: animated tile markers, a path painter and dotted box outlines. Each
 * painter derives from MeshPainter, which owns a child GameObject with a dynamic mesh preallocated
 * as a pool of collapsed quads. Painters write corners, UVs and colors into that pool and upload
 * it with PushChanges. Callers re-request indicators each frame and Indicators.Update redraws
 * every painter, so tiles and bounds fade or vanish on their own once requests stop. Painters must
 * be built after the singleton instance exists, since every MeshPainter parents its object under
 * Indicators.Instance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static entry points go through Instance to reach the painters created in Awake; the painters are
/// plain C# objects that this component drives from Update.
/// </summary>
public class Indicators : SingletonBehaviour<Indicators>
{
    /// <summary>
    /// Tiles hidden by ClearTiles; kept separate from _builderTilePainter, so clearing these tiles
    /// leaves the builder tile alone.
    /// </summary>
    private TilePainter _tilePainter;
    private PathPainter _pathPainter;
    private TilePainter _builderTilePainter;
    /// <summary>
    /// Shared outline used by the DrawBounds overloads without an index; each call overwrites the
    /// previous bounds, so only the last bounds set before Update are drawn.
    /// </summary>
    private BoundPainter _boundPainter;

    /// <summary>
    /// Extra outlines keyed by a caller-chosen index, created on first use by the indexed
    /// DrawBounds so several boxes can show at once; Update draws them in List order.
    /// </summary>
    private DictionaryList<int, BoundPainter> boundPainters = new DictionaryList<int, BoundPainter>();

    /// <summary>
    /// Returns a new BoundPainter and its GameObject without registering it here, so Update never
    /// draws it: the caller must call SetBounds and DrawBound itself each frame for it to appear.
    /// </summary>
    public static BoundPainter GetDrawBounds(out GameObject go)
    {
        var boundPainter = new BoundPainter();
        go = boundPainter.GetGameObject();
        return boundPainter;
    }
    /// <summary>
    /// Outlines expire after a couple of frames (see BoundPainter.DrawBound), so this must be
    /// called every frame the box should stay visible.
    /// </summary>
    public static void DrawBounds(Bounds bounds)
    {
        Instance._boundPainter.SetBounds(bounds, Quaternion.identity);
    }

    public static void DrawBounds(Bounds bounds, Quaternion orientation)
    {
        Instance._boundPainter.SetBounds(bounds, orientation);
    }

    /// <summary>
    /// The color is set on the shared painter's material and stays in effect for later DrawBounds
    /// calls that pass no color.
    /// </summary>
    public static void DrawBounds(Bounds bounds, Quaternion orientation, Color color)
    {
        Instance._boundPainter.SetColor(color);
        Instance._boundPainter.SetBounds(bounds, orientation);
    }

    /// <summary>
    /// Looks up or lazily adds the painter for this index; nothing here removes an index once
    /// added, it simply stops drawing after its timeout.
    /// </summary>
    public static void DrawBounds(Bounds bounds, Quaternion orientation, int index)
    {
        if (!Instance.boundPainters.ContainsKey(index))
        {
            Instance.boundPainters.Add(index, new BoundPainter());
        }
        Instance.boundPainters[index].SetBounds(bounds, orientation);
    }
    /// <summary>
    /// Ignored for an index that has not been drawn yet, so call DrawBounds with that index at
    /// least once before setting its color.
    /// </summary>
    public static void SetDrawBoundsColor(int index, Color color)
    {
        if (Instance.boundPainters.ContainsKey(index))
        {
            Instance.boundPainters[index].SetColor(color);
        }
    }

    /// <summary>
    /// Marks every active tile in the main tile painter for fade-out; the tiles are released later,
    /// when their animation finishes in Update.
    /// </summary>
    public static void ClearTiles()
    {
        Instance._tilePainter.HideAllTiles();
    }

    public static void HighLightTile(int x, int y, Color color, bool showInnerFrame = false)
    {
    }

    public static void DrawPath(Vector2[] points)
    {
        Instance._pathPainter.DrawPath(points);
    }

    public static void ClearPath()
    {
        Instance._pathPainter.ClearPath();
    }

    /// <summary>
    /// Shows a grey, 30% opaque tile at the location passed through Explorer.RoundedVector2. The
    /// tile dictionary compares Vector2 keys exactly, so repeated calls for one spot must produce
    /// an identical key to reuse the same animator; the tile hides itself about 0.05 s after the
    /// last call.
    /// </summary>
    public static void ShowBuilderTile(Vector2 vector, float height)
    {
        Instance._builderTilePainter.ShowTile(Explorer.RoundedVector2(vector), height, new Color(0.4f, 0.4f, 0.42f, 0.3f));
    }


    /// <summary>
    /// Painters are created after base.Awake because each MeshPainter constructor parents its
    /// GameObject under Indicators.Instance, which must already resolve.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Painters' child objects sit at the origin and their vertices are given as absolute
        // positions; keeping this parent at the origin as well stops those positions from being
        // offset.
        transform.position = Vector3.zero;
        _tilePainter = new TilePainter();
        _pathPainter = new PathPainter();
        _builderTilePainter = new TilePainter();
        _boundPainter = new BoundPainter();
    }

    /// <summary>
    /// Advances and re-uploads every painter once per frame; tile painters age their auto-hide
    /// timers here and bound painters their timeouts, which is what makes indicators disappear when
    /// callers stop requesting them.
    /// </summary>
    private void Update()
    {
        _tilePainter.Update();
        _pathPainter.Update();
        _builderTilePainter.Update();
        _boundPainter.DrawBound();
        for (int i = 0; i < boundPainters.List.Count; ++i)
        {
            boundPainters.List[i].DrawBound();
        }
    }
    /// <summary>
    /// Editor gizmos for the path painter: its points as colored spheres joined by lines, then the
    /// evaluated curve as a white polyline, all lifted 0.1 units above the stored positions.
    /// </summary>
    private void OnDrawGizmos()
    {
        #region visualizes the points being used for the curve
        for (int i = 0; i < _pathPainter._vec3Points.Count; ++i)
        {
            var c = Color.Lerp(Color.blue, Color.red, Mathf.InverseLerp(0, _pathPainter._vec3Points.Count, i));

            // Colors cycle in groups of three: indices 0, 3, 6 are yellow, 1, 4, 7 red, and 2, 5,
            // 8 blue.
            if (i % 3 == 0)
            {
                Gizmos.color = Color.yellow;
            }
            else if (i % 3 == 1)
            {
                Gizmos.color = Color.red;
            }
            else if (i % 3 == 2)
            {
                Gizmos.color = Color.blue;
            }
            // The first point is overridden to white to mark the start of the path.
            if (i == 0)
            {
                Gizmos.color = Color.white;
            }
            Gizmos.DrawSphere(_pathPainter._vec3Points[i] + Vector3.up * 0.1f, 0.05f);


            // Each point after the first is joined to its predecessor, giving a polyline through
            // all points.
            if (i != 0)
            {
                Gizmos.DrawLine(_pathPainter._vec3Points[i - 1] + Vector3.up * 0.1f, _pathPainter._vec3Points[i] + Vector3.up * 0.1f);
            }
        }
        #endregion
        #region visualizes the curve itself
        // Nothing is drawn when _curve has fewer than two points, since segments start at index 1.
        for (int i = 0; i < _pathPainter._curve.Count; i++)
        {
            Gizmos.color = Color.white;
            if (i != 0)
            {
                Gizmos.DrawLine(_pathPainter._curve[i - 1] + Vector3.up * 0.1f, _pathPainter._curve[i] + Vector3.up * 0.1f);
            }
        }
        #endregion

    }
    /// <summary>
    /// Base for every indicator painter: owns one GameObject with a MeshRenderer and a MeshFilter
    /// whose mesh is a fixed pool of quads, four vertices each. Subclasses fill quad slots with
    /// SetQuadPosition and SetQuadUVs or by writing the arrays directly, then call PushChanges;
    /// unused slots stay collapsed at the origin and draw nothing.
    /// </summary>
    public abstract class MeshPainter
    {
        protected MeshRenderer _renderer;
        protected MeshFilter _mFilter;
        protected Vector3[] _verts;
        protected Color[] _colors;
        protected Vector2[] _uvs;

        public GameObject GetGameObject()
        {
            return _renderer.gameObject;
        }
        /// <summary>
        /// Creates the painter's object under the Indicators singleton at the world origin, then
        /// allocates the quad pool.
        /// </summary>
        public MeshPainter(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Indicators.Instance.transform);
            go.transform.position = Vector3.zero;
            _renderer = go.AddComponent<MeshRenderer>();
            _mFilter = go.AddComponent<MeshFilter>();
            // GetVertexBufferSize is virtual and is called from this base constructor, so an
            // override runs before the subclass constructor body and must not depend on fields
            // that body sets; BoundPainter's constant 128 meets this.
            SetupGridMesh(GetVertexBufferSize());
        }

        /// <summary>
        /// 4096 vertices make 1024 quads; any override must return a multiple of 4, because
        /// SetupGridMesh fills four vertices per step.
        /// </summary>
        protected virtual int GetVertexBufferSize()
        {
            return 4096;
        }

        /// <summary>
        /// Uploads the CPU-side vertex, color and UV arrays; triangle indices are fixed at setup
        /// and never re-sent. Bounds are recalculated so culling matches the new positions, and
        /// normals only on request.
        /// </summary>
        protected void PushChanges(bool recalculateNormals = false)
        {
            _mFilter.mesh.vertices = _verts;
            _mFilter.mesh.colors = _colors;
            _mFilter.mesh.uv = _uvs;
            _mFilter.mesh.RecalculateBounds();
            if (recalculateNormals)
            {
                _mFilter.mesh.RecalculateNormals();
            }
        }

        /// <summary>
        /// Collapses every quad by zeroing positions only; colors and UVs keep their old values,
        /// which does not matter because zero-area triangles render nothing. With pushChange false
        /// the caller writes new quads and calls PushChanges itself, as TilePainter.Update does.
        /// </summary>
        protected void Clear(bool pushChange = false)
        {
            for (int i = 0; i < _verts.Length; i++)
            {
                _verts[i] = Vector3.zero;
            }
            if (pushChange)
            {
                _mFilter.mesh.vertices = _verts;
            }
        }

        /// <summary>
        /// Builds the quad pool: size vertices, all at the origin, each group of four given
        /// unit-square UVs, white color and two triangles. Example: size 128 yields 32 quads and
        /// 192 indices.
        /// </summary>
        private void SetupGridMesh(int size = 4096)
        {
            var gridMesh = new Mesh();

            _verts = new Vector3[size];
            _uvs = new Vector2[_verts.Length];
            var _indices = new List<int>(_verts.Length * 3);
            _colors = new Color[_verts.Length];

            for (int i = 0; i < _verts.Length; i += 4)
            {
                _verts[i] = Vector3.zero;
                _verts[i + 1] = Vector3.zero;
                _verts[i + 2] = Vector3.zero;
                _verts[i + 3] = Vector3.zero;

                _uvs[i] = new Vector2(0.0f, 0.0f);
                _uvs[i + 1] = new Vector2(0.0f, 1.0f);
                _uvs[i + 2] = new Vector2(1.0f, 1.0f);
                _uvs[i + 3] = new Vector2(1.0f, 0.0f);

                _colors[i + 0] = Color.white;
                _colors[i + 1] = Color.white;
                _colors[i + 2] = Color.white;
                _colors[i + 3] = Color.white;

                // Two triangles per quad, (0,1,2) and (0,2,3), so the corner order passed to
                // SetQuadPosition sets the triangles' winding.
                _indices.Add(i + 0);
                _indices.Add(i + 1);
                _indices.Add(i + 2);
                _indices.Add(i + 0);
                _indices.Add(i + 2);
                _indices.Add(i + 3);
            }

            // Flags the mesh for frequent updates, since painters rewrite its vertices every
            // frame.
            gridMesh.MarkDynamic();

            gridMesh.vertices = _verts;
            gridMesh.uv = _uvs;
            gridMesh.triangles = _indices.ToArray();
            gridMesh.colors = _colors;
            _mFilter.mesh = gridMesh;
        }

        /// <summary>
        /// Writes the four corners of quad slot nr into vertices nr*4 to nr*4+3; nr must stay below
        /// the buffer size divided by 4. reverseWinding stores the corners in reverse order,
        /// flipping which way the quad's triangles face.
        /// </summary>
        protected void SetQuadPosition(int nr, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, bool reverseWinding = false)
        {
            if (reverseWinding)
            {
                _verts[(nr * 4)] = p3;
                _verts[(nr * 4) + 1] = p2;
                _verts[(nr * 4) + 2] = p1;
                _verts[(nr * 4) + 3] = p0;
            }
            else
            {
                _verts[(nr * 4)] = p0;
                _verts[(nr * 4) + 1] = p1;
                _verts[(nr * 4) + 2] = p2;
                _verts[(nr * 4) + 3] = p3;
            }
        }

        /// <summary>
        /// UVs are written in the given order even for quads placed with reverseWinding, so for
        /// those the UV passed as p0 lands on the position passed as p3.
        /// </summary>
        protected void SetQuadUVs(int nr, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            _uvs[(nr * 4)] = p0;
            _uvs[(nr * 4) + 1] = p1;
            _uvs[(nr * 4) + 2] = p2;
            _uvs[(nr * 4) + 3] = p3;
        }
    }

    /// <summary>
    /// Draws a set of animated square tile markers. Each tile has a TileAnimator keyed by its
    /// location; every frame Update rebuilds the mesh from the active animators, so a tile's slot
    /// comes from its current list position rather than being fixed.
    /// </summary>
    private class TilePainter : MeshPainter
    {

        private byte[,] currentVisableTiles;

        private Material _matTileIndicator;

        #region Animation Curves

        private AnimationCurve tileAppearCurve = new AnimationCurve(new Keyframe(0, 0, 0.01368462f, 0.01368462f), new Keyframe(0.4349703f, 0.9766917f, -1.663517f, -1.663517f), new Keyframe(0.7272787f, 0.976824f, -0.5403087f, -0.5403087f), new Keyframe(1, 1, 0, 0));
        private AnimationCurve tileDisappearCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2));

        #endregion
        /// <summary>
        /// Animators still drawing, in slot order; an animator leaves this list and tileDictionary
        /// in the same step once its fade-out completes.
        /// </summary>
        private readonly List<TileAnimator> activeTiles = new List<TileAnimator>();
        /// <summary>
        /// Lookup by exact Vector2 location, so a repeated ShowTile reuses the running animation
        /// instead of restarting it.
        /// </summary>
        private readonly Dictionary<Vector2, TileAnimator> tileDictionary = new Dictionary<Vector2, TileAnimator>();

        public TilePainter() : base("TilePainter")
        {
            _matTileIndicator = Resources.Load<Material>("Materials/TileIndicator");
            _renderer.sharedMaterial = _matTileIndicator;
            _renderer.receiveShadows = false;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        }

        /// <summary>
        /// Order matters: the pool is zeroed without uploading, then each live animator writes its
        /// slot, then one PushChanges uploads the result, so slots of tiles removed this frame are
        /// already empty.
        /// </summary>
        public void Update()
        {
            Clear();
            for (int i = 0; i < activeTiles.Count; i++)
            {
                // Finished animators are dropped from both collections and i steps back so the
                // element that moved into position i is not skipped; later tiles then draw into
                // lower slots from this frame on.
                if (activeTiles[i].IsDone)
                {
                    tileDictionary.Remove(activeTiles[i].Location);
                    activeTiles.RemoveAt(i);
                    i--;
                }
                else
                {
                    // The loop index is the slot; TileAnimator.Update writes vertices index*8 to
                    // index*8+3, so with the 4096-vertex pool at most 512 tiles can be active at
                    // once.
                    activeTiles[i].Update(i);
                }
            }
            PushChanges();
        }

        /// <summary>
        /// A new location gets a fresh animator starting from scale 0; an existing one keeps its
        /// animation state and is only refreshed with the new height.
        /// </summary>
        public void ShowTile(Vector2 location, float height, Color color)
        {
            if (!tileDictionary.ContainsKey(location))
            {
                var tileAnim = new TileAnimator(this, location, height, color);
                tileDictionary.Add(location, tileAnim);
                activeTiles.Add(tileAnim);
            }
            else
            {
                {
                    // Re-adds the animator only if activeTiles lacks it, so it is never listed
                    // twice.
                    if (!activeTiles.Contains(tileDictionary[location]))
                    {
                        activeTiles.Add(tileDictionary[location]);
                    }
                }
                // Cancels a pending fade-out and resets the auto-hide timer; this must keep being
                // called within about 0.05 s for the tile to stay visible.
                tileDictionary[location].ShowTile(height);
            }
        }


        /// <summary>
        /// Only flags the tile; it keeps animating out and Update removes it once its animation
        /// time reaches zero. Unknown locations are ignored.
        /// </summary>
        public void HideTile(Vector2 location)
        {
            if (tileDictionary.ContainsKey(location))
            {
                tileDictionary[location].RemoveTile();
            }
        }

        /// <summary>
        /// Returns null when no animator exists for the key, including after a tile has finished
        /// fading out.
        /// </summary>
        public TileAnimator GetTileAnimator(Vector2 key)
        {
            if (tileDictionary.ContainsKey(key))
            {
                return tileDictionary[key];
            }
            return null;
        }

        /// <summary>
        /// RemoveTile only sets a flag, so the list is not modified while this loop runs.
        /// </summary>
        public void HideAllTiles()
        {
            var list = activeTiles;
            foreach (var tile in list)
            {
                tile.RemoveTile();
            }
        }

        /// <summary>
        /// Per-tile animation state. Each frame Update advances the appear or disappear phase,
        /// blends in any highlight and writes one quad into the owning painter's arrays.
        /// </summary>
        public class TileAnimator
        {
            private bool _isDone;
            Vector2 _location;
            TilePainter _painter;
            private bool _remove;
            private float _height;
            private float _tileHeight;
            private Color _color;
            private Color _originalColor;
            private Color _highlightColor;
            private bool _highlit;
            private float _highlitTimer;
            private float _autoHideTimer;

            private float _animTime;


            /// <summary>
            /// Half the width of the drawn quad; at full appearance it is 0.45, a 0.9-unit square,
            /// or 0.495 (0.99 wide) while fully highlighted.
            /// </summary>
            private float _scale = 0.5f;
            private float _scaleMod = 1.0f;
            private float _randomSpeed = 1f;

            private bool _showInnerFrame;

            public bool IsDone
            {
                get
                {
                    return _isDone;
                }
            }
            public Vector2 Location
            {
                get
                {
                    return _location;
                }
            }

            public TileAnimator(TilePainter tilePainter, Vector2 location, float height, Color color)
            {
                _painter = tilePainter;
                _location = location;
                _tileHeight = height;
                _originalColor = color;
                _color = color;
                _animTime = 0;
                // Random per-tile factor on animation speed: at 1 the appear phase (animTime 0 to
                // 1 at 2 per second) takes 0.5 s, at 0.75 about 0.67 s and at 1.5 about 0.33 s.
                _randomSpeed = UnityEngine.Random.Range(0.75f, 1.50f);
            }
            /// <summary>
            /// Starts the fade-out on the next Update; only ShowTile clears this flag again.
            /// </summary>
            public void RemoveTile()
            {
                _remove = true;
            }
            public void ShowTile(float height)
            {
                _tileHeight = height;
                if (_remove)
                {
                    _remove = false;
                    // A tile shown again mid fade-out resumes the appear phase from the lower of
                    // its current time and 0.45; when capped, the appear curve already has a
                    // keyframe near 0.98 at about 0.435, so the tile comes back near full size.
                    if (_animTime > 0.45f)
                    {
                        _animTime = 0.45f;
                    }
                }
                _autoHideTimer = 0;
            }

            /// <summary>
            /// A highlight lasts one frame: Update clears the flag and the inner-frame choice after
            /// using them, so call this every frame the highlight should hold. It also resets the
            /// auto-hide timer.
            /// </summary>
            public void Hightlight(Color highlightColor, bool showInnerFrame = false)
            {

                _highlightColor = highlightColor;
                _highlit = true;
                _autoHideTimer = 0;
                _showInnerFrame = showInnerFrame;
            }

            public void Update(int index)
            {

                // The highlight blend rises at 15 per second and falls at 5 per second, reaching
                // full in about 0.07 s and fading over 0.2 s.
                if (_highlit)
                {
                    _highlitTimer += Time.deltaTime * 15f;
                }
                else
                {
                    _highlitTimer -= Time.deltaTime * 5f;
                }
                _highlit = false;
                _highlitTimer = Mathf.Clamp01(_highlitTimer);
                _color = Color.Lerp(_originalColor, _highlightColor, _highlitTimer);
                // Highlighted tiles grow by up to 10%, eased by SmoothStep as the blend goes from
                // 0 to 1.
                _scaleMod = Mathf.SmoothStep(1f, 1.1f, _highlitTimer);
                if (!_remove)
                {
                    // Appear phase: scale follows the appear curve up to 0.45, while height starts
                    // 0.15 above the target and settles as the curve nears 1. Example: a curve
                    // value of 0.5 gives half-width 0.225 and a lift of 0.075.
                    _scale = _painter.tileAppearCurve.Evaluate(_animTime) * 0.45f * _scaleMod;
                    _animTime = Mathf.Clamp01(_animTime + Time.deltaTime * 2f * _randomSpeed);
                    _height = _tileHeight + ((1 - _painter.tileAppearCurve.Evaluate(_animTime)) * 0.15f);
                    _autoHideTimer += Time.deltaTime;
                    // Auto-hide: without a ShowTile or Hightlight call for more than 0.05 s, the
                    // tile starts fading out by itself.
                    if (_autoHideTimer > 0.05f)
                    {
                        RemoveTile();
                    }
                }
                else
                {
                    // Disappear phase: animTime runs back down at 2.3 per second times the random
                    // factor and doubles as alpha, so the tile shrinks and fades together; once it
                    // reaches 0 the tile is flagged done and Update drops it.
                    _scale = _painter.tileDisappearCurve.Evaluate(_animTime) * 0.45f * _scaleMod;
                    _animTime -= Time.deltaTime * 2.3f * _randomSpeed;
                    _color = new Color(_color.r, _color.g, _color.b, _animTime);
                    if (_animTime <= 0)
                    {
                        _isDone = true;
                    }
                }
                // The tile's top sits 0.075 above the given height.
                var yOffset = 0.075f;
                // Each tile owns an 8-vertex stride but fills only the first four, so every other
                // quad slot stays collapsed. Corners are the location plus or minus scale, with
                // the Vector2's y used as world z.
                _painter._verts[index * 8] = new Vector3(_location.x - _scale, _height + yOffset, _location.y - _scale);
                _painter._verts[index * 8 + 1] = new Vector3(_location.x - _scale, _height + yOffset, _location.y + _scale);
                _painter._verts[index * 8 + 2] = new Vector3(_location.x + _scale, _height + yOffset, _location.y + _scale);
                _painter._verts[index * 8 + 3] = new Vector3(_location.x + _scale, _height + yOffset, _location.y - _scale);


                _painter._colors[index * 8] = _color;
                _painter._colors[index * 8 + 1] = _color;
                _painter._colors[index * 8 + 2] = _color;
                _painter._colors[index * 8 + 3] = _color;


                // The UVs pick the left or right half of the texture's upper half; the inner-frame
                // cell is used only on frames where Hightlight requested it.
                if (!_showInnerFrame)
                {
                    _painter._uvs[index * 8] = new Vector2(0, 1) * 0.5f;
                    _painter._uvs[index * 8 + 1] = new Vector2(0, 2) * 0.5f;
                    _painter._uvs[index * 8 + 2] = new Vector2(1, 2) * 0.5f;
                    _painter._uvs[index * 8 + 3] = new Vector2(1, 1) * 0.5f;
                }
                else
                {
                    _painter._uvs[index * 8] = new Vector2(1, 1) * 0.5f;
                    _painter._uvs[index * 8 + 1] = new Vector2(1, 2) * 0.5f;
                    _painter._uvs[index * 8 + 2] = new Vector2(2, 2) * 0.5f;
                    _painter._uvs[index * 8 + 3] = new Vector2(2, 1) * 0.5f;
                }
                _showInnerFrame = false;
            }
        }
    }

    /// <summary>
    /// Holds path state that Indicators.OnDrawGizmos reads (_vec3Points and _curve) and renders
    /// through its quad pool with the MovePathIndicator material.
    /// </summary>
    private class PathPainter : MeshPainter
    {
        private UnityEngine.Vector2[] _newPoints;  //stored points of the path to be drawn
        private UnityEngine.Vector3[] _tempPoints;  //temporary holder for points while drawing outlines on either side of the path
        private UnityEngine.Material _material;
        private UnityEngine.Matrix4x4 _mat;
        private List<Vector3> _points = new List<Vector3>();
        public List<Vector3> _vec3Points = new List<Vector3>();
        BezierPath _bPath = new BezierPath();
        public List<Vector3> _curve = new List<Vector3>();

        public PathPainter() : base("PathPainter")
        {
            _material = Resources.Load<Material>("Materials/MovePathIndicator");
            _renderer.sharedMaterial = _material;
            _renderer.receiveShadows = false;
            // ShadowsOnly makes Unity render this mesh only into shadow maps, not as visible
            // geometry.
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            // Scratch buffer sized to the vertex pool, 4096 by default.
            _tempPoints = new Vector3[GetVertexBufferSize()];
        }
        /// <summary>
        /// Redraws from the stored _newPoints every frame while _points holds anything; ClearPath
        /// empties _points, which stops this.
        /// </summary>
        public void Update()
        {
            if (_points.Count > 0)
            {
                DrawPath(_newPoints);
            }
        }

        public void DrawPath(Vector2[] points)
        {
        }


        /// <summary>
        /// Resets all path state and uploads a zeroed vertex buffer at once, so the path disappears
        /// without waiting for Update.
        /// </summary>
        public void ClearPath()
        {
            _newPoints = new Vector2[0];
            _points.Clear();
            _vec3Points.Clear();
            _curve.Clear();
            Clear(true);
        }
    }

    /// <summary>
    /// Draws the outline of an oriented box as dotted strips: each of the six faces gets four
    /// strips along its border, 24 quads in all, so every box edge is covered by one strip from
    /// each face meeting there. The outline disappears shortly after the last SetBounds.
    /// </summary>
    public class BoundPainter : MeshPainter
    {
        /// <summary>
        /// Cached property id for the material's _Color.
        /// </summary>
        int _shaderColorId = Shader.PropertyToID("_Color");
        private Bounds _bounds;
        private Material _mat;
        private float _timeout;
        /// <summary>
        /// Strip width in the box's local units, measured inward from each edge.
        /// </summary>
        private float stripWidth = 0.035f;
        /// <summary>
        /// Texture repeats per unit of edge length; each strip's v range is its edge length times
        /// this, rounded.
        /// </summary>
        private float _dotRepeat = 8;
        private bool _shouldTimeout = true;
        Matrix4x4 matrix;

        /// <summary>
        /// Added to each dimension, which pushes every side of the box out by 0.0125.
        /// </summary>
        private float _boundsBuffer = 0.025f;

        Quaternion _orientation = Quaternion.identity;


        public BoundPainter() : base("BoundPainter")
        {
            _mat = Resources.Load<Material>("Materials/BoundLineMat");
            _renderer.sharedMaterial = _mat;
            _renderer.receiveShadows = false;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        public void SetBounds(Bounds bounds, Quaternion orientation, bool shouldTimeOut = true)
        {
            // Example: a 1x2x1 box becomes 1.025x2.025x1.025 about the same center. Resetting
            // _timeout restarts the visibility window.
            _bounds = new Bounds(bounds.center, new Vector3(bounds.size.x + _boundsBuffer, bounds.size.y + _boundsBuffer, bounds.size.z + _boundsBuffer));
            _timeout = 0;
            _orientation = orientation;
        }

        public void SetColor(Color color)
        {
            // Renderer.material gives this renderer its own material instance, so the color
            // applies to this painter only and not to other users of BoundLineMat.
            _renderer.material.SetColor(_shaderColorId, color);
        }


        /// <summary>
        /// 24 quads need 96 vertices; 128 gives 32 slots.
        /// </summary>
        protected override int GetVertexBufferSize()
        {
            return 128;
        }

        public void DrawBound()
        {
            // After more than 0.02 s without SetBounds the pool is zeroed and uploaded, hiding the
            // outline. At 60 fps (about 0.0167 s per frame) the first two DrawBound calls after a
            // SetBounds draw the box and the third clears it.
            if (_timeout > 0.02f)
            {
                Clear();
                PushChanges();
                return;
            }
            // _shouldTimeout is true as initialised; if it were false the timer would not advance
            // and the outline would persist.
            _timeout += (_shouldTimeout) ? Time.deltaTime : 0;
            // The box is rebuilt around the origin in local space, and every corner is then mapped
            // by the matrix below, which applies the orientation and then moves the box to the
            // stored center at unit scale.
            var b = new Bounds(Vector3.zero, _bounds.size);



            matrix.SetTRS(_bounds.center, _orientation, Vector3.one);
            // Quads 0-3 lie on the face at local min z: 0 and 1 are the vertical strips at min x
            // and max x, 2 and 3 the horizontal strips at min y and max y.
            SetQuadPosition(0, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.min.y, b.min.z)));
            // Vertical strips map v from 0 to round(height x 8); a padded height of 1.025 gives
            // round(8.2) = 8 repeats.
            SetQuadUVs(0, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(1, matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)));
            SetQuadUVs(1, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(2, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y + stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y + stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)));
            // Horizontal strips rotate the UV corners so the repeating v axis still runs along the
            // strip's length.
            SetQuadUVs(2, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)));
            SetQuadPosition(3, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y - stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y - stripWidth, b.min.z)));
            SetQuadUVs(3, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)));

            // Quads 4-7 repeat 0-3 on the max z face with reversed winding, since that face points
            // the opposite way.
            SetQuadPosition(4, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.min.y, b.max.z)), true);
            SetQuadUVs(4, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(5, matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)), true);
            SetQuadUVs(5, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(6, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y + stripWidth, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y + stripWidth, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)), true);
            SetQuadUVs(6, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)));
            SetQuadPosition(7, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y - stripWidth, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y - stripWidth, b.max.z)), true);
            SetQuadUVs(7, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)));

            // Quads 8-11 lie on the face at max x: strips along y at min z and max z, then strips
            // along z at min y and max y.
            SetQuadPosition(8, matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z + stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z + stripWidth)));
            SetQuadUVs(8, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(9, matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)));
            SetQuadUVs(9, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(10, matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y + stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y + stripWidth, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)));
            SetQuadUVs(10, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));
            SetQuadPosition(11, matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y - stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y - stripWidth, b.max.z)));
            SetQuadUVs(11, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));

            // Quads 12-15 mirror 8-11 on the min x face with reversed winding.
            SetQuadPosition(12, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z + stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z + stripWidth)), true);
            SetQuadUVs(12, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(13, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)), true);
            SetQuadUVs(13, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.y * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(14, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y + stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y + stripWidth, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)), true);
            SetQuadUVs(14, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));
            SetQuadPosition(15, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y - stripWidth, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y - stripWidth, b.max.z)), true);
            SetQuadUVs(15, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));

            // Quads 16-19 lie on the top face at max y: strips along x at min z and max z and
            // along z at min x and max x, with reversed winding.
            SetQuadPosition(16, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z + stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z + stripWidth)), true);
            SetQuadUVs(16, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(17, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), true);
            SetQuadUVs(17, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(18, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.max.y, b.max.z)), true);
            SetQuadUVs(18, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));
            SetQuadPosition(19, matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.max.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.max.y, b.max.z)), true);
            SetQuadUVs(19, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));

            // Uploads the first 20 quads; the bottom face below is written afterwards and uploaded
            // by the final PushChanges.
            PushChanges(recalculateNormals: true);

            // Quads 20-23 lie on the bottom face at min y, laid out like the top face but with
            // normal winding, opposite to the top.
            SetQuadPosition(20, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z + stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z + stripWidth)));
            SetQuadUVs(20, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, 0f));
            SetQuadPosition(21, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z - stripWidth)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)));
            SetQuadUVs(21, new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.x * _dotRepeat)), new Vector2(1f, 0f));

            SetQuadPosition(22, matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x + stripWidth, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.min.x, b.min.y, b.max.z)));
            SetQuadUVs(22, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));
            SetQuadPosition(23, matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.min.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x, b.min.y, b.max.z)), matrix.MultiplyPoint3x4(new Vector3(b.max.x - stripWidth, b.min.y, b.max.z)));
            SetQuadUVs(23, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(b.size.z * _dotRepeat)), new Vector2(1f, Mathf.Round(b.size.z * _dotRepeat)));
            PushChanges(recalculateNormals: true);
        }
    }


    /// <summary>
    /// Draws a square grid of dotted lines around a position snapped to whole units, timing out
    /// like BoundPainter unless SetPos is called again.
    /// </summary>
    private class GridPainter : MeshPainter
    {
        private Material _mat;
        private float _timeout;
        private const int _LINES = 25;
        private Vector3 _pos;
        private float stripWidth = 0.035f;
        private float _dotRepeat = 8;

        private float _boundsBuffer = 0.025f;

        public GridPainter() : base("GridPainter")
        {
            _mat = Resources.Load<Material>("Materials/GridLines");
            _renderer.sharedMaterial = _mat;
            _renderer.receiveShadows = false;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        public void SetPos(Vector3 pos)
        {
            _timeout = 0;
            // x and z are floored so the grid lines land on integer coordinates; (3.7, 1.2, -0.4)
            // snaps to (3, 1.2, -1).
            _pos = new Vector3(Mathf.Floor(pos.x), pos.y, Mathf.Floor(pos.z));
        }

        public void Draw()
        {
            // Zeroing first means a timed-out grid uploads an empty pool on the next line, while a
            // live grid is rebuilt from scratch.
            Clear();
            if (_timeout > 0.02f)
            {
                PushChanges();
                return;
            }
            // Publishes the snapped position as the global shader vector GridWorldFade.
            Shader.SetGlobalVector("GridWorldFade", _pos);
            _timeout += Time.deltaTime;
            float width = _LINES;

            int nr = 0;
            int i = -_LINES;

            int maxLines = _LINES;
            for (; i < maxLines; ++i)
            {
                // Lines parallel to x at z = i, 0.07 wide (plus or minus stripWidth), raised 0.05
                // above the snapped position.
                SetQuadPosition(nr, new Vector3(-width, 0.05f, (-stripWidth) + i) + _pos, new Vector3(-width, 0.05f, (stripWidth) + i) + _pos, new Vector3(width, 0.05f, (stripWidth) + i) + _pos, new Vector3(width, 0.05f, (-stripWidth) + i) + _pos);
                // v runs to round(25 x 2 x 8) = 400, one repeat per eighth of a unit along the
                // 50-unit line.
                SetQuadUVs(nr, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(width * 2f * _dotRepeat)), new Vector2(1f, Mathf.Round(width * 2f * _dotRepeat)));
                nr++;
            }
            for (i = -_LINES; i < maxLines; ++i)
            {
                // The second pass continues slot numbering from 50 for lines parallel to z at x =
                // i.
                SetQuadPosition(nr, new Vector3((-stripWidth) + i, 0.05f, -width) + _pos, new Vector3((stripWidth) + i, 0.05f, -width) + _pos, new Vector3((stripWidth) + i, 0.05f, width) + _pos, new Vector3((-stripWidth) + i, 0.05f, width) + _pos);
                SetQuadUVs(nr, new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, Mathf.Round(width * 2f * _dotRepeat)), new Vector2(1f, Mathf.Round(width * 2f * _dotRepeat)));
                nr++;

            }
            PushChanges();
        }
    }
}
