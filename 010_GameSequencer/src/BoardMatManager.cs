/*
 * Keeps the board mat's color index in step across clients and fades the shared board material
 * toward the colors at that index. The index comes from board sync data, from the back end's
 * initial state, or from a network op. Local changes made through the public setter are broadcast
 * through the op sender, which is registered when the board sets up its sync providers. Update
 * blends the main and secondary colors toward the pair chosen by CurrentIndex, and the blend
 * restarts whenever the index changes.
 */
using Bounce.Singletons;
using UnityEngine;
using System;
using DataModel;
using Unity.Mathematics;
using static Bounce.Singletons.SimpleSingletonBehaviour<BoardMatManager>;

public class BoardMatManager : SimpleSingletonBehaviour<BoardMatManager>, IExternalSyncDataProvider, IExternalOpReceiver<BoardMatManager.SetMatColorOp>
{
    [SerializeField]
    private Transform _ground;
    [SerializeField]
    private Transform _colliderTransform;
    [SerializeField]
    private Material _boardMaterial;
    [SerializeField]
    private Color[] _matColor;
    [SerializeField]
    private Color[] _matSecondColor;
    
    /// <summary>
    /// Current colors and blend progress are static and shared. When _lerper is at or above 1 the
    /// fade is finished and Update stops touching the material.
    /// </summary>
    private static Color _curMainColor;
    private static Color _curSecColor;
    private static float _lerper;

    public static byte CurrentIndex { get; private set; }

    // DataModel
    private static ExternalOpHub<SetMatColorOp> _sender;
    

    public struct SetMatColorOp
    {
        public readonly byte ColorIndex;

        public SetMatColorOp(byte colorIndex) => this.ColorIndex = colorIndex;
    }

    protected override void OnSetupInternals()
    {
        // Each handler is removed before it is added, so repeated setup never registers it twice.
        // Index 0 of both color arrays seeds the current colors, so neither array may be empty.
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
        
        BoardSessionManager.OnCurrentBoardChanged -= OnBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnBoardChanged;
        
        _curMainColor = _matColor[0];
        _curSecColor = _matSecondColor[0];
        _lerper = 0;
    }

    protected override void OnInstanceDestroy()
    {
        OnChangeMattColorIndex = null;
    }

    private void OnBoardSetup(ExternalSyncManager mgr)
    {
        _sender = mgr.RegisterAsSyncDataProvider<BoardMatManager, SetMatColorOp>(this,
            ExternalOp.Create<BoardMatManager, SetMatColorOp>(this));
    }

    private void OnBoardChanged()
    {
        // When no board is current, the mat returns to index 0 without sending an op.
        if (BoardSessionManager.Board == null)
        {
            SetBoardColorIndex(0, false);
            
        }
    }

    public static void SetBoardColorStateFromBackendState(BoardInitState initState)
    {
        if (HasInstance)
        {
            Instance.SetBoardColorIndex(initState.BoardMatColorIndex, false);
        }
    }

    // Board
    public void OnBoardSyncSerialize(BrSerialize.Writer writer) => writer.Write<byte>(CurrentIndex);

    public void OnBoardSyncDeserialize(DataModel.Board board, BrSerialize.Reader reader)
    {
        // Reads the single byte written by OnBoardSyncSerialize and applies it without announcing
        // it.
        reader.Read<byte>(out var index);
        SetBoardColorIndex(index, false);
    }

    private void Update()
    {
        if (_lerper < 1)
        {
            // The blend factor grows by three per second, and each step lerps from the current
            // color, reaching the target once _lerper hits 1. At 60 frames per second each step
            // adds about 0.05, so the fade takes about 20 frames.
            _lerper += Time.deltaTime * 3;
            _curMainColor = Color.Lerp(_curMainColor, _matColor[CurrentIndex], Mathf.Clamp01(_lerper));
            _curSecColor = Color.Lerp(_curSecColor, _matSecondColor[CurrentIndex], Mathf.Clamp01(_lerper));
            _boardMaterial.SetColor("_MattColor", _curMainColor);
            _boardMaterial.SetColor("_OcclusionColor", _curSecColor);
        }
    }

    public static event Action<int> OnChangeMattColorIndex;

    public void SetMatSize(float3 size)
    {
        // Scales the ground to one tenth of the given size on each axis; for example a size of
        // (50, 1, 50) gives a scale of (5, 0.1, 5).
        _ground.localScale = size * 0.1f;
    }
    
    /// <summary>
    /// Public entry point: a valid index that differs from the current one is also sent to other
    /// clients.
    /// </summary>
    public void SetBoardColorIndex(byte index) => this.SetBoardColorIndex(index, true);

    private bool IsValidColorIndex(byte index) =>
        _matColor != null && _matSecondColor != null &&
        index < _matColor.Length && index < _matSecondColor.Length;

    private void SetBoardColorIndex(byte index, bool announce)
    {
        // Invalid indexes are logged and dropped. An unchanged index does nothing: no event fires,
        // no fade restarts and nothing is sent. _sender is null until board setup registers it, so
        // sends before then are skipped.
        if (!IsValidColorIndex(index))
        {
            Debug.LogWarning($"Ignoring board mat color index {index}, it is out of range");
            return;
        }

        if (index != CurrentIndex)
        {
            CurrentIndex = index;
            OnChangeMattColorIndex?.Invoke(index);
            _lerper = 0;

            if (announce)
            {
                _sender?.Send(new SetMatColorOp(index));
            }
        }
    }

    public void OnOp(SetMatColorOp op, MessageInfo info)
    {
        if (!IsValidColorIndex(op.ColorIndex))
        {
            Debug.LogWarning($"Ignoring board mat color index {op.ColorIndex}, it is out of range");
            return;
        }

        // Received ops are applied without announcing, so the op is not sent back out.
        SetBoardColorIndex(op.ColorIndex, false);
        // Only the principal GM client also stores the index on the back end, so one client writes
        // the stored value and not every receiver.
        if (BoardSessionManager.OurClientIsPrincipleGm)
        {
            var retries = 3;
            GarteTro.Api3.UpdateBoardMatState0(op.ColorIndex, resp =>
                {
                    if (resp.ResCode == 0)
                    {
                        Debug.Log("~UpdateBoardMatState0: Success");
                    }
                    else
                    {
                        Debug.LogWarning($"~TODO: UpdateBoardMatState0: ResCode={resp.ResCode}");
                    }
                }, e => { Debug.LogWarning("~TODO: UpdateBoardMatState0: " + e); },
                we =>
                {
                    // Counts down from 3 and returns true while the count stays at or above zero:
                    // true on the first three calls, false on the fourth.
                    retries--;
                    return retries >= 0;
                });
        }
    }
}
