/*
 * Clip behaviour that makes its Creature attack its target creature when the clip's playable
 * starts playing; the clip asset assigns Creature.
 */
using System;
using UnityEngine.Playables;

[Serializable]
public class TM_CharAttackEventBehaviour : PlayableBehaviour
{
    public Creature Creature;

    public override void OnGraphStart(Playable playable)
    {
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        Creature.AttackTargetCreature();
        base.OnBehaviourPlay(playable, info);
    }
}
