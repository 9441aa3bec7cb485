/*
 * Mixer for the attack-event track. Each frame it reads every input and its behaviour without
 * changing them. The attack itself starts from each clip's TM_CharAttackEventBehaviour when that
 * clip plays.
 */
using UnityEngine;
using UnityEngine.Playables;


public class TM_CharAttackEventMixerBehaviour : PlayableBehaviour
{
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
	{
		int inputCount = playable.GetInputCount ();
		for (int i = 0; i < inputCount; i++)
		{
			float inputWeight = playable.GetInputWeight(i);
			ScriptPlayable<TM_CharAttackEventBehaviour> inputPlayable = (ScriptPlayable<TM_CharAttackEventBehaviour>)playable.GetInput(i);
			TM_CharAttackEventBehaviour input = inputPlayable.GetBehaviour ();

		}
	}
    public override void OnGraphStop(Playable playable)
    {
        base.OnGraphStop(playable);
    }
}
