/*
 * Moves a boxed value toward an end value over frames. to() and delayedCall() fill a
 * TweenDescriptor, and the private constructor adds the tween to the shared Tweens list and hooks
 * Step onto TweenController.Instance.UpdateEvent, so that controller must exist before any tween
 * is made. Each Step spends the delay, advances the clock, eases the progress and interpolates
 * between the ends, then calls updateMethod. Yoyo turns and loops restart the clock. The last leg,
 * Destroy or OnCompleteEvent unhooks the tween and drops it from the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tweening
{
    /// <summary>
    /// Moves a value (float, Vector2, Vector3, Color or Quaternion) from one end to the other over
    /// time, eased, calling updateMethod with each new Value and completeMethod at the end. Every
    /// running tween is in Tweens and is stepped by the TweenController's UpdateEvent.
    /// </summary>
    public class Tween
    {
        /// <summary>
        /// Chosen through GetEasingFunction, where linear and any unlisted value both give Linear.
        /// </summary>
        public enum EaseType
        {
            linear,
            spring,
            easeInQuad,
            easeOutQuad,
            easeInOutQuad,
            easeInCubic,
            easeOutCubic,
            easeInOutCubic,
            easeInOutQuart,
            easeOutExpo,
            easeInOutExpo,
            easeInElastic,
            easeOutElastic,
            easeOutBounce,
        }

        /// <summary>
        /// The running tweens, shared by all of them.
        /// </summary>
        public static List<Tween> Tweens = new List<Tween>();

        private readonly TweenDescriptor _descriptor;
        private readonly IEaser _easer;
        /// <summary>
        /// Set only by delayedCall. When present, Step and OnCompleteEvent take the call-once path.
        /// </summary>
        private readonly VoidDelegate _delayedAction;

        /// <summary>
        /// Seconds into the current leg. It is zeroed at each yoyo turn or loop, so time past a
        /// leg's end is dropped rather than carried over.
        /// </summary>
        private float _elapsed;
        private float _delayLeft;
        /// <summary>
        /// A negative loops count acts like zero, since Step only checks for more than zero.
        /// </summary>
        private int _loopsLeft;
        private bool _backwards;
        private bool _paused;
        private bool _destroyed;

        /// <summary>
        /// The current value, of the type of the end values.
        /// </summary>
        public object Value { get; private set; }

        private Tween(TweenDescriptor descriptor, VoidDelegate delayedAction)
        {
            _descriptor = descriptor;
            _easer = new Easer(GetEasingFunction(descriptor.easeType));
            _delayedAction = delayedAction;
            _delayLeft = descriptor.delay;
            _loopsLeft = descriptor.loops;
            Value = descriptor.fromValue;

            Tweens.Add(this);
            TweenController.Instance.UpdateEvent += Step;
        }

        /// <summary>
        /// Starts a tween from fromValue to toValue over time seconds, after delay seconds. With yoyo
        /// each run is followed by one back to the start; loops is how many more times it runs.
        /// </summary>
        public static Tween to(object fromValue, object toValue, float time, EaseType easeType, TweenDelegate updateMethod, TweenDelegate completeMethod = null, float delay = 0f, bool yoyo = false, int loops = 0)
        {
            // fromValue must box the same type as toValue, because Interpolate unboxes it as
            // toValue's type. A float end with an int start throws InvalidCastException once Step
            // interpolates. A null toValue falls to Interpolate's default case.
            var descriptor = new TweenDescriptor
            {
                ObjectType = toValue?.GetType(),
                fromValue = fromValue,
                toValue = toValue,
                easeType = easeType,
                time = time,
                delay = delay,
                yoyo = yoyo,
                loops = loops,
                updateMethod = updateMethod,
                completeMethod = completeMethod,
            };
            return new Tween(descriptor, null);
        }

        /// <summary>
        /// Calls method once, delay seconds from now, unless the tween is destroyed first.
        /// </summary>
        public static Tween delayedCall(float delay, VoidDelegate method)
        {
            // No end values or time: Step reaches the delayed-action check before any
            // interpolation. With delay 0 the method still waits for the next UpdateEvent instead
            // of running here.
            var descriptor = new TweenDescriptor
            {
                easeType = EaseType.linear,
                delay = delay,
            };
            return new Tween(descriptor, method);
        }

        public void Pause()
        {
            // Step returns before touching the delay or the clock, so both stay frozen until
            // Resume.
            _paused = true;
        }

        public void Resume()
        {
            _paused = false;
        }

        /// <summary>
        /// Stops the tween where it is; completeMethod is not called.
        /// </summary>
        public void Destroy()
        {
            if (_destroyed)
            {
                return;
            }

            _destroyed = true;
            Tweens.Remove(this);
            // If HasInstance is false the unhook is skipped, but the tween is still marked
            // destroyed and removed from Tweens.
            if (TweenController.HasInstance)
            {
                TweenController.Instance.UpdateEvent -= Step;
            }
        }

        /// <summary>
        /// Finishes the tween at once: the value jumps to its end, the update and complete methods
        /// are called, and the tween is destroyed. Does nothing once the tween is over.
        /// </summary>
        public void OnCompleteEvent()
        {
            if (_destroyed)
            {
                return;
            }

            // Destroying first stops further steps and makes a reentrant call from the callbacks
            // below return early.
            Destroy();

            if (_delayedAction != null)
            {
                _delayedAction();
                return;
            }

            // A yoyo tween ends back at its start.
            Value = _descriptor.yoyo ? _descriptor.fromValue : _descriptor.toValue;
            _descriptor.updateMethod?.Invoke(this);
            _descriptor.completeMethod?.Invoke(this);
        }

        private void Step()
        {
            if (_paused || _destroyed)
            {
                return;
            }

            float deltaTime = Time.deltaTime;

            // Example: _delayLeft 0.5 and a 0.7 s frame leave -0.2, so 0.2 s counts toward the
            // tween. _delayLeft stays negative, and this branch is skipped from then on.
            if (_delayLeft > 0f)
            {
                _delayLeft -= deltaTime;
                if (_delayLeft > 0f)
                {
                    return;
                }

                // The part of the frame past the delay counts toward the tween.
                deltaTime = -_delayLeft;
            }

            if (_delayedAction != null)
            {
                OnCompleteEvent();
                return;
            }

            _elapsed += deltaTime;
            // Example: time 2 and elapsed 0.5 give 0.25. A time of zero or less gives 1 at once,
            // so the tween ends on its first step.
            float progress = _descriptor.time > 0f ? Mathf.Clamp01(_elapsed / _descriptor.time) : 1f;
            // On a backward leg, progress 0.25 is handed to the easer as 0.75, so the return
            // replays the forward curve in reverse.
            float eased = _easer.ease(_backwards ? 1f - progress : progress);
            Value = Interpolate(_descriptor.fromValue, _descriptor.toValue, eased);
            _descriptor.updateMethod?.Invoke(this);

            if (progress < 1f)
            {
                return;
            }

            // With yoyo and loops 1, the legs run forward, back, forward, back, and only then
            // reach completion.
            if (_descriptor.yoyo && !_backwards)
            {
                _backwards = true;
                _elapsed = 0f;
                return;
            }

            if (_loopsLeft > 0)
            {
                _loopsLeft--;
                _backwards = false;
                _elapsed = 0f;
                return;
            }

            Destroy();
            _descriptor.completeMethod?.Invoke(this);
        }

        /// <summary>
        /// Float, vector and color use unclamped lerps, so spring and elastic curves carry the
        /// value past its ends. Quaternion.Slerp clamps t to 0..1, so rotations stop at the ends.
        /// Any other type holds from until t reaches 1, then jumps to to.
        /// </summary>
        private static object Interpolate(object from, object to, float t)
        {
            switch (to)
            {
                case float end:
                    return Mathf.LerpUnclamped((float)from, end, t);
                case Vector2 end:
                    return Vector2.LerpUnclamped((Vector2)from, end, t);
                case Vector3 end:
                    return Vector3.LerpUnclamped((Vector3)from, end, t);
                case Color end:
                    return Color.LerpUnclamped((Color)from, end, t);
                case Quaternion end:
                    return Quaternion.Slerp((Quaternion)from, end, t);
                default:
                    return t < 1f ? from : to;
            }
        }

        private static EasingFunction GetEasingFunction(EaseType easeType)
        {
            switch (easeType)
            {
                case EaseType.spring:         return Spring;
                case EaseType.easeInQuad:     return EaseInQuad;
                case EaseType.easeOutQuad:    return EaseOutQuad;
                case EaseType.easeInOutQuad:  return EaseInOutQuad;
                case EaseType.easeInCubic:    return EaseInCubic;
                case EaseType.easeOutCubic:   return EaseOutCubic;
                case EaseType.easeInOutCubic: return EaseInOutCubic;
                case EaseType.easeInOutQuart: return EaseInOutQuart;
                case EaseType.easeOutExpo:    return EaseOutExpo;
                case EaseType.easeInOutExpo:  return EaseInOutExpo;
                case EaseType.easeInElastic:  return EaseInElastic;
                case EaseType.easeOutElastic: return EaseOutElastic;
                case EaseType.easeOutBounce:  return EaseOutBounce;
                default:                      return Linear;
            }
        }

        private static float Linear(float start, float end, float value)
        {
            return start + (end - start) * value;
        }

        /// <summary>
        /// Overshoots the end and settles back onto it.
        /// </summary>
        private static float Spring(float start, float end, float value)
        {
            value = Mathf.Clamp01(value);
            // 0 maps to 0 and 1 maps to 1, but 0.5 maps to about 1.05. The damped sine plus value,
            // scaled by 1 + 1.2(1 - value), overshoots before settling.
            value = (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + 1.2f * (1f - value));
            return start + (end - start) * value;
        }

        private static float EaseInQuad(float start, float end, float value)
        {
            return start + (end - start) * value * value;
        }

        private static float EaseOutQuad(float start, float end, float value)
        {
            // Equals start + range(2v - v²), so v 0.5 gives 0.75 of the range.
            return start - (end - start) * value * (value - 2f);
        }

        private static float EaseInOutQuad(float start, float end, float value)
        {
            // Doubling runs an ease-in over the first half and an ease-out over the second, each
            // covering half the range. v 0.25 gives 0.125, and v 0.75 gives 0.875.
            value *= 2f;
            if (value < 1f)
            {
                return start + (end - start) * 0.5f * value * value;
            }
            value--;
            return start - (end - start) * 0.5f * (value * (value - 2f) - 1f);
        }

        private static float EaseInCubic(float start, float end, float value)
        {
            return start + (end - start) * value * value * value;
        }

        private static float EaseOutCubic(float start, float end, float value)
        {
            // Shifting to v - 1 makes the cube rise fast, then flatten. v 0.5 gives 1 - 0.125 =
            // 0.875.
            value--;
            return start + (end - start) * (value * value * value + 1f);
        }

        private static float EaseInOutCubic(float start, float end, float value)
        {
            value *= 2f;
            if (value < 1f)
            {
                return start + (end - start) * 0.5f * value * value * value;
            }
            value -= 2f;
            return start + (end - start) * 0.5f * (value * value * value + 2f);
        }

        private static float EaseInOutQuart(float start, float end, float value)
        {
            // Same halves as EaseInOutCubic with a fourth power. v 0.75 gives 0.96875 of the
            // range.
            value *= 2f;
            if (value < 1f)
            {
                return start + (end - start) * 0.5f * value * value * value * value;
            }
            value -= 2f;
            return start - (end - start) * 0.5f * (value * value * value * value - 2f);
        }

        private static float EaseOutExpo(float start, float end, float value)
        {
            // At value 1 the formula alone stops at 1 - 2^-10 of the range, so this returns end
            // exactly.
            if (value >= 1f)
            {
                return end;
            }
            return start + (end - start) * (1f - Mathf.Pow(2f, -10f * value));
        }

        private static float EaseInOutExpo(float start, float end, float value)
        {
            // Both guards snap the ends, where the formulas sit 2^-11 of the range short. The two
            // halves meet at exactly half the range when value is 0.5.
            if (value <= 0f)
            {
                return start;
            }
            if (value >= 1f)
            {
                return end;
            }
            value *= 2f;
            if (value < 1f)
            {
                return start + (end - start) * 0.5f * Mathf.Pow(2f, 10f * (value - 1f));
            }
            value--;
            return start + (end - start) * 0.5f * (2f - Mathf.Pow(2f, -10f * value));
        }

        /// <summary>
        /// One oscillation, in units of progress. The quarter-period shift inside each sine makes
        /// the wave -1 at value 0 in EaseOutElastic and at the end in EaseInElastic.
        /// </summary>
        private const float ElasticPeriod = 0.3f;

        private static float EaseInElastic(float start, float end, float value)
        {
            if (value <= 0f)
            {
                return start;
            }
            if (value >= 1f)
            {
                return end;
            }
            // With value shifted into -1..0, the 2^(10·value) envelope reaches 1 at the end, where
            // the sine is -1, so the result equals end.
            value--;
            float wave = Mathf.Sin((value - ElasticPeriod / 4f) * (2f * Mathf.PI) / ElasticPeriod);
            return start - (end - start) * Mathf.Pow(2f, 10f * value) * wave;
        }

        private static float EaseOutElastic(float start, float end, float value)
        {
            if (value <= 0f)
            {
                return start;
            }
            if (value >= 1f)
            {
                return end;
            }
            // Just above value 0 the wave is near -1 and the envelope near 1, so the curve leaves
            // start without a jump. By value 0.5 the envelope is 1/32, so the swing around end is
            // small.
            float wave = Mathf.Sin((value - ElasticPeriod / 4f) * (2f * Mathf.PI) / ElasticPeriod);
            return start + (end - start) * (Mathf.Pow(2f, -10f * value) * wave + 1f);
        }

        private static float EaseOutBounce(float start, float end, float value)
        {
            // Four parabolas, split at 1, 2 and 2.5 over 2.75. Since 7.5625 is 2.75 squared, each
            // arc reaches the full range at its breakpoints. The later three dip between them to
            // 0.75, 0.9375 and 0.984375 of the range, and value 1 returns end exactly.
            float range = end - start;
            if (value < 1f / 2.75f)
            {
                return start + range * (7.5625f * value * value);
            }
            if (value < 2f / 2.75f)
            {
                value -= 1.5f / 2.75f;
                return start + range * (7.5625f * value * value + 0.75f);
            }
            if (value < 2.5f / 2.75f)
            {
                value -= 2.25f / 2.75f;
                return start + range * (7.5625f * value * value + 0.9375f);
            }
            value -= 2.625f / 2.75f;
            return start + range * (7.5625f * value * value + 0.984375f);
        }
    }
}
