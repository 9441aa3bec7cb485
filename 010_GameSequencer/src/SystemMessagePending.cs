/*
 * Pending dialog with an optional countdown whose remaining fraction drives the fill of the timer
 * image. Update counts down with unscaled time, so a paused time scale does not stop it. On
 * reaching zero it calls the run-out callback once and then clears it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SystemMessagePending : SystemMessagePanel
{
	[SerializeField]
	private TextMeshProUGUI _title;

	[SerializeField]
	private TextMeshProUGUI _description;

	[SerializeField]
	private Image _timerImage;

	private float _timer;
	private float _maxTime;
	private Action OnTimerRunOut;

	public void Setup(string title, string description, float runtime = 0f, Action OnTimerRunOut = null)
	{
		gameObject.SetActive(true);
		transform.SetAsLastSibling();

		_title.text = title;
		UpdateDescription(description);
		SetTimer(runtime);
		this.OnTimerRunOut = OnTimerRunOut;
	}

	public void UpdateDescription(string value)
	{
		_description.text = value;
	}

	public void SetTimer(float time)
	{
		_maxTime = time;
		_timer = time;
	}

	public override void Update()
	{
		base.Update();
		if (_timer <= 0)
		{
			OnTimerRunOut?.Invoke();
			OnTimerRunOut = null;
			_timer = 0;
		}
		else
		{
			_timer -= Time.unscaledDeltaTime;
		}
		// For example, _maxTime 10 and _timer 2.5 give a fill of 0.25.
		_timerImage.fillAmount = Mathf.InverseLerp(0, _maxTime, _timer);
	}
}
