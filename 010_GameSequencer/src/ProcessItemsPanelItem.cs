/*
 * One row of the process panel, animated through idle, processing and finished looks by polling
 * its shared ProcessObject. Setup prepares a pooled row for reuse. CheckStatus, called every frame
 * by the panel, moves a private Stage forward and starts tweens: the label slides right and the
 * spinner appears, the spinner turns at a speed taken from a curve, and on finishing its fill
 * ramps to full before a checkmark bounces in. Remove tweens a height offset that the panel's
 * layout applies, then calls back so the panel can drop the row.
 */
using Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ProcessItemsPanelItem : FactoryItemBehaviour
{
    /// <summary>
    /// Stage checks rely on declaration order: IsProcessing holds from Processing onward, and
    /// IsFinished holds for both Finished and Removing.
    /// </summary>
    private enum Stage
    {
        Init,
        Idle,
        Processing,
        DoneProcessing,
        Finished,
        Removing
    }
    
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private AnimationCurve spinnerSpeedCurve;

    [SerializeField] private RectTransform spinner;
    [SerializeField] private Image spinnerImage;

    [SerializeField] private RectTransform checkMark;
    
    [SerializeField] private RectTransform rect;
    
    public RectTransform RectT => rect;

    private float _timer = 0f;
    /// <summary>
    /// Spinner fill fraction, kept between 0.2 and 0.8 while spinning; the finishing fill tween
    /// starts from this value.
    /// </summary>
    private float _filler = .3f;
    private Tween _onFinishedTween;
    private Tween _onSpawnCheckmarkTween;

    private int _index = -1;
    public int Index => _index;
    
    /// <summary>
    /// Added to the y given in SetPosition; during Remove it grows from 0 to the row's height.
    /// </summary>
    private float _heightOffset;

    private ProcessItemsPanel.ProcessObject _processObject;
    private Stage _currentStage;

    public bool IsProcessing => _currentStage > Stage.Idle;
    public bool IsRemoving => _currentStage == Stage.Removing;
    public bool IsFinished => _currentStage > Stage.DoneProcessing;

    private Action<ProcessItemsPanelItem> _onRemoveCallback;
    private Tween _removeTween;
    
    public void Setup(ProcessItemsPanel.ProcessObject processObject, int index)
    {
        // Pooled rows keep old values, so the offset, callback, label inset and icons are reset
        // here; an inset of 10 matches the start of the slide tween.
        _heightOffset = 0;
        _onRemoveCallback = null;
        
        var nameOffsets = text.rectTransform.offsetMin;
        nameOffsets.x = 10;
        text.rectTransform.offsetMin = nameOffsets;
        
        spinnerImage.gameObject.SetActive(false);
        checkMark.gameObject.SetActive(false);

        _processObject = processObject;
        _index = index;

        text.text = processObject.name;

        _currentStage = Stage.Init;
    }

    public void CheckStatus()
    {
        if (_processObject == null)
            return;

        if (_processObject.state == ProcessItemsPanel.ProcessObject.State.Processing && _currentStage < Stage.Processing)
        {
            StartProcessing();
            // The stage advances one step per call, so a row starting at Init reaches Processing
            // on the second call, and StartProcessing runs on both calls.
            _currentStage++;
        }

        // The stage jumps to Finished, skipping DoneProcessing, even when Processing was never
        // seen; because the test is against DoneProcessing, this branch runs only once.
        if (_processObject.state == ProcessItemsPanel.ProcessObject.State.Finished && _currentStage < Stage.DoneProcessing)
        {
            OnFinished();
            _currentStage = Stage.Finished;
        }

        // A row that has just finished is past Processing, so it spins only inside its finishing
        // tween from then on.
        if (_currentStage == Stage.Processing)
        {
            Processing();
        }
    }
    
    public void SetPosition(float height)
    {
        // For example, a height of -30 with an offset of 12 during removal puts the row at y -18.
        RectT.anchoredPosition = new Vector2(0f, height + _heightOffset);
    }
 
    public void Remove(Action<ProcessItemsPanelItem> onRemovedCallback)
    {
        // Setting Removing first makes IsRemoving true at once and keeps both CheckStatus branches
        // from starting again.
        _currentStage = Stage.Removing;

        _onRemoveCallback = onRemovedCallback;
        _removeTween?.Destroy();
        // The offset goes from 0 to the row's height in 0.4 s, and the stored callback runs when
        // the tween completes.
        _removeTween = Tween.to(0f, rect.rect.height, 0.4f, Tween.EaseType.easeInOutQuad,
            tween =>
            {
                _heightOffset = (float)tween.Value;
            }, 
            tween =>
            {
                _onRemoveCallback?.Invoke(this);
            });
    }

    private void StartProcessing()
    {
        _onFinishedTween?.Destroy();
        // The label's left inset slides from 10 to 45 over 0.3 s; the spinner is shown only when
        // this slide completes.
        _onFinishedTween = Tween.to(10f, 45f, 0.3f, Tween.EaseType.easeOutQuad, tween =>
        {
            var offsets = text.rectTransform.offsetMin;
            offsets.x = (float)tween.Value;
            text.rectTransform.offsetMin = offsets;
        }, tween =>
        {
            spinnerImage.gameObject.SetActive(true);
        });
    }

    private void Processing()
    {
        _timer += Time.deltaTime;
        // The curve value gives turns per second, so a value of 2 turns the spinner 720 degrees
        // per second; the fill is that value times 0.25, clamped, so 2 gives 0.5 and 4 is clamped
        // to 0.8.
        spinner.Rotate(0,0, Time.deltaTime * 360 * spinnerSpeedCurve.Evaluate(_timer));
        _filler = Mathf.Clamp(spinnerSpeedCurve.Evaluate(_timer) * .25f, .2f, .8f);
        spinnerImage.fillAmount = _filler;
    }

    private void OnFinished()
    {
        _onFinishedTween?.OnCompleteEvent();

        var offsets = text.rectTransform.offsetMin;
        // The inset is set straight to its end value, so the label lands in the same place whether
        // or not the slide had finished.
        offsets.x = 45f;
        text.rectTransform.offsetMin = offsets;
        
        // The fill rises from its current fraction to 1 over 1 s while the spinner keeps turning;
        // _filler is still recomputed, but the image shows the tween value, and the checkmark
        // appears at the end.
        _onFinishedTween = Tween.to(_filler, 1f, 1f, Tween.EaseType.easeOutQuad, tween =>
        {
            spinner.Rotate(0,0, Time.deltaTime * 360 * spinnerSpeedCurve.Evaluate(_timer));
            _timer += Time.deltaTime;
            _filler = Mathf.Clamp(spinnerSpeedCurve.Evaluate(_timer) * .25f, .2f, .8f);
            spinnerImage.fillAmount = (float)tween.Value;
        }, tween =>
        {
            SpawnCheckmark();
        });
        
    }

    private void SpawnCheckmark()
    {
        _onSpawnCheckmarkTween?.Destroy();
        // The checkmark scales from half size to full in 0.4 s with a bounce, and is activated on
        // each tween update.
        _onSpawnCheckmarkTween = Tween.to(0.5f, 1f, 0.4f, Tween.EaseType.easeOutBounce, tween =>
        {
            checkMark.localScale = Vector3.one * (float)tween.Value;
            checkMark.gameObject.SetActive(true);
        });
    }
}
