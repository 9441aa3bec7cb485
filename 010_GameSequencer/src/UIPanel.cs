/*
 * Animates a panel open or closed, either by sliding its anchored position or by fading a
 * CanvasGroup. Open and Close only flip _isOpen (Open also activates the object) and store a
 * one-shot callback. Update moves _timeValue toward _transitionTime or toward 0, derives
 * _lerpValue in the range 0 to 1, fires the completion event and callback, and then applies the
 * transition. When fully closed, the object deactivates itself, which also stops Update.
 */
using System;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	private Action CompletelyOpenCallback;
	private Action CompletelyClosedCallback;
	
	public enum TransitionType
	{
		None,
		Slide,
		Opacity
	}
	
	// Values
	[SerializeField] private TransitionType _transition;
	[SerializeField] private Vector2 _hiddenPosition;
	[SerializeField] private Vector2 _openPosition;
	[SerializeField] private bool _isOpen;
	[SerializeField] private float _transitionTime = 1;
	private bool IsOpen => _isOpen;
	private AnimationCurve _slideCurve;
	[SerializeField] private AnimationCurve _openCurve;
	[SerializeField] private AnimationCurve _closeCurve;

	private CanvasGroup _cGroup;

	private float _lerpValue;
	private float _timeValue;
	
	#region Events
	// When the panel is completely open
	private event Action OnCompletelyOpen;
	// When the panel is completely closed
	private event Action OnCompletelyClosed;
	#endregion

	#region Panel Functionality
	// Called when the game starts
	public virtual void Awake()
	{
		// The open position comes from the layout at Awake and overrides the serialized value.
		_openPosition = gameObject.GetComponent<RectTransform>().anchoredPosition;
		_cGroup = GetComponent<CanvasGroup>();
		// A panel that starts open has a full timer, so Update does nothing until the panel is
		// closed.
		if (_isOpen)
		{
			_timeValue = _transitionTime;
			_lerpValue = 1;
		}
		
		switch (_transition)
		{
			case TransitionType.Slide:
				// Setup
				if (IsOpen)
				{
					gameObject.GetComponent<RectTransform>().anchoredPosition = _openPosition;
					// The curve is chosen for the next direction: an open panel next plays the
					// close curve.
					_slideCurve = _closeCurve;
				}
				else
				{
					gameObject.GetComponent<RectTransform>().anchoredPosition = _hiddenPosition;
					_slideCurve = _openCurve;
				}
				break;
			case TransitionType.Opacity:
				if (_cGroup != null)
				{
					_cGroup.alpha = _isOpen ? 1 : 0;
				}
				break;
		}

		// Because this handler is subscribed here, every full close deactivates the object.
		OnCompletelyClosed += UIPanel_OnCompletelyClosed;
	}

	private void UIPanel_OnCompletelyClosed()
	{
		gameObject.SetActive(false);
	}

	// Opens or Closes the panel based on it's current state
	public virtual void ToggleOpenClose()
	{
		// This decides by activeSelf, not by _isOpen. During a close animation the object is still
		// active, so Close is called and does nothing, because _isOpen is already false.
		if (gameObject.activeSelf)
		{
			Close();
		}
		else
		{
			Open();
		}
	}
	
	// Opens the panel
	public virtual void Open()
	{
		Open(null);
	}
	
	public void Open(Action callback = null)
	{
		// Open is ignored while the object is still active, for example in the middle of a close
		// animation.
		if (!_isOpen && !gameObject.activeSelf)
		{
			// This replaces any earlier callback that has not fired yet.
			CompletelyOpenCallback = callback;
			gameObject.SetActive(true);
			_isOpen = true;
		}
	}

	// Closes the panel
	public virtual void Close()
	{
		Close(null);
	}
	
	public void Close(Action callback = null)
	{
		if (_isOpen && gameObject.activeSelf)
		{
			CompletelyClosedCallback = callback;
			_isOpen = false;
		}
	}

	// Called every frame by Unity
	public virtual void Update()
	{
		// Open
		if (_isOpen && _timeValue < _transitionTime)
		{
			_timeValue += Time.deltaTime;
			// InverseLerp clamps its result to the range 0 to 1. For example, with _transitionTime
			// 1, a time of 0.98 plus 0.05 gives 1.03, so the lerp is 1 and the time is clamped
			// back to 1.
			_lerpValue = Mathf.InverseLerp(0, _transitionTime, _timeValue);
			
			// Completely Open
			if (_lerpValue >= 1)
			{
				_timeValue = Mathf.Clamp(_timeValue, 0, _transitionTime);
				
				// The event fires first; the callback is then cleared so it fires only once.
				OnCompletelyOpen?.Invoke();
				if (CompletelyOpenCallback != null)
				{
					CompletelyOpenCallback();
					CompletelyOpenCallback = null;
				}

				_slideCurve = _closeCurve;
			}
		}
		// Close
		else if(!_isOpen && _timeValue > 0)
		{
			_timeValue -= Time.deltaTime;
			// The timer is clamped before InverseLerp so it never goes below 0.
			_timeValue = Mathf.Clamp(_timeValue, 0, _transitionTime);
			_lerpValue = Mathf.InverseLerp(0, _transitionTime, _timeValue);
			
			// Completely Closed
			if (_lerpValue <= 0)
			{
				// The event handler deactivates the object before the one-shot callback runs.
				OnCompletelyClosed?.Invoke();
				if (CompletelyClosedCallback != null)
				{
					CompletelyClosedCallback();
					CompletelyClosedCallback = null;
				}
				_slideCurve = _openCurve;
			}
		}

		// Animate
		switch(_transition)
		{
			case TransitionType.Slide:
				SlideTransitionUpdate(); break;
			case TransitionType.Opacity:
				OpacityUpdate(); break;
		}
	}

	// Handles the slide transition
	private void SlideTransitionUpdate()
	{
		// The curve is evaluated at 1 minus the lerp, so a value of 0 means the open position and
		// 1 means the hidden position.
		gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(_openPosition, _hiddenPosition, _slideCurve.Evaluate(1f - _lerpValue));
	}

	// Handles the opacity transition
	private void OpacityUpdate()
	{
		// Without a CanvasGroup, the opacity transition does nothing.
		if (_cGroup == null) return;
		_cGroup.alpha = _lerpValue;
	}
	
	#endregion
}
