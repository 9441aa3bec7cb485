/*
 * Mixer for the rotate-to track. Fields keep one clip's captured start values from frame to frame.
 * Turns of 15 degrees or less are skipped by jumping the clip to its end. OnGraphStop clears the
 * state.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Turns the creature's rotator toward its target creature once per clip, capturing the start
/// state on the clip's first active frame.
/// </summary>
public class TL_RotateToMixerBehaviour : PlayableBehaviour
{
    /// <summary>
    /// _activeInput is -1 until an input has been captured, so the first active input always
    /// captures.
    /// </summary>
    bool m_FirstFrameHappened;
    int _activeInput = -1;
    Quaternion _startRotation;
    Creature _creatureTarget;
    float _angle;
    float _startHeight;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Nothing runs until a CreatureManager instance exists.
        if (!CreatureManager.Instance)
            return;

        int inputCount = playable.GetInputCount();

        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            if (inputWeight <= 0f)
                continue;
            ScriptPlayable<TL_RotateToBehaviour> inputPlayable = (ScriptPlayable<TL_RotateToBehaviour>)playable.GetInput(i);
            TL_RotateToBehaviour input = inputPlayable.GetBehaviour();
            // Normalized clip time: 0.5 s into a 2 s clip gives t = 0.25.
            var t = Mathf.InverseLerp(0, (float)inputPlayable.GetDuration(), (float)inputPlayable.GetTime());

            // Start rotation, height and angle are taken once when an input becomes active and kept
            // until another input becomes active or OnGraphStop resets them.
            if (!m_FirstFrameHappened || _activeInput != i)
            {
                _startRotation = input.Target.rotation;
                _startHeight = input.Target.localPosition.z;
                m_FirstFrameHappened = true;
                _activeInput = i;

                if (CreaturePresenter.TryGetAsset(input.Creature.TargetCreature, out var asset))
                {
                    _creatureTarget = asset.Creature;
                    // Both positions are flattened to y = 0, so only the horizontal direction to
                    // the target counts.
                    var dirToFrontTarget = _creatureTarget.transform.position;
                    dirToFrontTarget.y = 0;
                    var dirFromHolder = input.Creature.transform.position;
                    dirFromHolder.y = 0;
                    Vector3 toOther = (dirToFrontTarget - dirFromHolder).normalized;
                    // Vector3.Angle gives 0 to 180 degrees between the Target's left (-right) and
                    // the target direction. The sign is kept when that direction points against
                    // Target.up and flipped otherwise, so 40 with a positive dot becomes -40.
                    _angle = Vector3.Angle(-input.Target.right, toOther);
                    _angle = Vector3.Dot(input.Target.up, toOther) < 0 ? _angle : -_angle;
                }
                else
                {
                    _creatureTarget = null;
                }
            }
            // With no target found, or a turn of 15 degrees or less, the clip is skipped by
            // setting its time to its duration.
            if(_creatureTarget != null && Mathf.Abs(_angle) > 15)
            {
                // Rotation eases from the captured start to the start turned by _angle about local
                // Z, with TurnCurve(t) as the blend. VerticalFlair is added to the captured
                // height, so that curve is an offset, not an absolute height.
                input.Target.rotation = Quaternion.Slerp(_startRotation, _startRotation * Quaternion.Euler(0, 0, _angle), input.TurnCurve.Evaluate(t));
                
                var pos = input.Target.localPosition;
                pos.z = _startHeight + input.VerticalFlair.Evaluate(t);
                input.Target.localPosition = pos;
            }
            else
            {
                inputPlayable.SetTime(inputPlayable.GetDuration());
            }
        }
    }

    /// <summary>
    /// Clearing the state makes the next graph run capture fresh start values.
    /// </summary>
    public override void OnGraphStop(Playable playable)
    {
        m_FirstFrameHappened = false;
        _activeInput = -1;
        _creatureTarget = null;
        _angle = 0f;
    }
}
