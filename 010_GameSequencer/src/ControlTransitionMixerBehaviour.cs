using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ControlTransitionMixerBehaviour : PlayableBehaviour
{
    private ControlTransition ctrT;
    private float defaultTransition = 0f;
    private bool firstFrameHappened = false;

    private float _prevTransition;
    private int _prevState;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        ctrT = playerData as ControlTransition;

        if (ctrT == null) return;

        int inputCount = playable.GetInputCount();

        float transition = 0f;
        int state = 0;
        float totalWeight = 0f;

        for (int i = 0; i < inputCount; i++)
        {
            float weight = playable.GetInputWeight(i);
            var inputPlayable = (ScriptPlayable<ControlTransitionBehaviour>)playable.GetInput(i);
            ControlTransitionBehaviour input = inputPlayable.GetBehaviour();

            transition += input.transition * weight;
            // State follows whichever input holds more than half the weight; in an even cross-fade
            // the previous value stays.
            state = weight > 0.5f ? input.transitionState : state;
            totalWeight += weight;
        }

        // When there are no clips, the last values are replayed so the target keeps its pose.
        if (inputCount == 0)
        {
            transition = _prevTransition;
            state = _prevState;
        }

        // The first nonzero transition saves the current value so it can be restored when the
        // graph is destroyed.
        if (transition > 0f && !firstFrameHappened)
        {
            firstFrameHappened = true;
            defaultTransition = ctrT.GetTransitionValue();
            ctrT.StartTransition();
        }

        ctrT.UpdateTransition(transition);
        ctrT.State = state;

        _prevTransition = transition;
        _prevState = state;
    }

    public override void OnPlayableDestroy(Playable playable)
    {
        if (ctrT != null)
        {
            // Puts back the value saved at start and ends the transition, then clears the flag so
            // a reused mixer saves again.
            ctrT.UpdateTransition(defaultTransition);
            ctrT.EndTransition();
        }
        firstFrameHappened = false;
    }
}
