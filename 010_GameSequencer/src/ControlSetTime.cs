using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public abstract class ControlSetTime : MonoBehaviour, ISetupActionTimeline, ITimeControl
{
    private bool _hasBeenSetup;

    protected bool HasBeenSetup => _hasBeenSetup;

    /// <summary>
    /// Marks as set up only after OnSetup returns, so a throwing OnSetup leaves HasBeenSetup false.
    /// </summary>
    public void Setup(ActionTimeline actionTimeline)
    {
        OnSetup(actionTimeline);
        _hasBeenSetup = true;
    }

    public abstract void OnSetup(ActionTimeline actionTimeline);

    public virtual void SetTime(double time)
    {
    }

    public virtual void OnControlTimeStart()
    {
    }

    public virtual void OnControlTimeStop()
    {
    }
}
