using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public abstract class ControlTransition : MonoBehaviour, ISetupActionTimeline
{
    private bool _hasBeenSetup;
    protected bool HasBeenSetup => _hasBeenSetup;

    /// <summary>
    /// Written by the transition mixer every frame it processes.
    /// </summary>
    public int State = 0;

    /// <summary>
    /// Same order as ControlSetTime: OnSetup runs, then the flag is set.
    /// </summary>
    public void Setup(ActionTimeline actionTimeline)
    {
        OnSetup(actionTimeline);
        _hasBeenSetup = true;
    }

    public abstract void UpdateTransition(float value);

    public abstract void StartTransition();
    public abstract void EndTransition();

    public abstract void OnSetup(ActionTimeline actionTimeline);
    public abstract float GetTransitionValue();
}
