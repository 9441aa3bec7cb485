/*
 * Holds up to four curves for one animated target and kind, and bakes them into fixed-rate samples
 * for an unmanaged packed form. SetChannel fills the curves first. Pack then turns the target into
 * an index and samples every present channel from time 0 to the latest last key of any curve. It
 * also records each channel's pre and post wrap modes, falling back to the set's default when a
 * curve says Default. Position, Euler rotation and scale pack into float3 samples, while Float
 * packs only channel X into plain floats.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using BSR;
using Bounce.Unmanaged;

using static Bounce.Unmanaged.NativeCollectionExtensionMethods;

namespace Bounce.Animation
{
    /// <summary>
    /// Stored as a byte in the packed data; Unknown is rejected by Pack with an exception.
    /// </summary>
    public enum TsAnimationKind : byte
    {
        Unknown,
        Position,
        RotationEuler,
        Scale,
        Float,
    }

    /// <summary>
    /// Unity's Once and ClampForever both collapse to Clamp here.
    /// </summary>
    public enum TsWrapMode : byte
    {
        Clamp,
        Loop,
        PingPong,
    }

    /// <summary>
    /// X, Y and Z double as component indices 0, 1 and 2 into a float3 when sampling; SetChannel
    /// treats NA as X.
    /// </summary>
    public enum TsChannelId : byte
    {
        X,
        Y,
        Z,
        W,
        NA,
    }

    /// <summary>
    /// Has no W slot, so a W curve's own wrap modes are never recorded.
    /// </summary>
    public struct TsWrapMode3
    {
        public TsWrapMode ChannelX;
        public TsWrapMode ChannelY;
        public TsWrapMode ChannelZ;
    }

    public sealed class TsAnimationSequenceSet
    {
        public GameObject Target;
        public TsAnimationKind Kind;

        public AnimationCurve ChannelX;
        public AnimationCurve ChannelY;
        public AnimationCurve ChannelZ;
        public AnimationCurve ChannelW;

        public TsWrapMode DefaultWrapMode;

        /// <summary>
        /// Takes the latest last-key time across all channels, with an absent channel counting as
        /// 0, so a set with no curves has duration 0; Unity keeps a curve's keys sorted by time, so
        /// the last key is its end.
        /// </summary>
        public float Duration => math.max(CurveDuration(ChannelX), math.max(CurveDuration(ChannelY), math.max(CurveDuration(ChannelZ), CurveDuration(ChannelW))));

        public TsAnimationSequenceSet(GameObject target, TsAnimationKind kind, WrapMode defaultWrapMode)
        {
            Target = target;
            Kind = kind;
            // When the clip's wrap mode is Default, the set falls back to Clamp.
            DefaultWrapMode = ConvertWrapMode(defaultWrapMode, TsWrapMode.Clamp);
        }

        /// <summary>
        /// NA writes to channel X, the single-value slot that Float sets read.
        /// </summary>
        public void SetChannel(AnimationCurve curve, TsChannelId channelId)
        {
            switch (channelId)
            {
                case TsChannelId.X:
                case TsChannelId.NA:
                    ChannelX = curve;
                    break;

                case TsChannelId.Y:
                    ChannelY = curve;
                    break;

                case TsChannelId.Z:
                    ChannelZ = curve;
                    break;

                case TsChannelId.W:
                    ChannelW = curve;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(channelId), channelId, null);
            }
        }

        /// <summary>
        /// Default means no choice was made, so the caller's fallback is returned; any value not
        /// listed throws.
        /// </summary>
        static TsWrapMode ConvertWrapMode(WrapMode wm, TsWrapMode defaultVal)
        {
            switch (wm)
            {
                case WrapMode.Default:
                    return defaultVal;

                case WrapMode.Once:
                case WrapMode.ClampForever:
                    return TsWrapMode.Clamp;

                case WrapMode.Loop:
                    return TsWrapMode.Loop;

                case WrapMode.PingPong:
                    return TsWrapMode.PingPong;

                default:
                    throw new Exception("Unknown WrapMode");

            }
        }

        /// <summary>
        /// Pack allocates only one of Samples or Samples3, chosen by Kind, and does not write the
        /// other.
        /// </summary>
        public struct Packed
        {
            public int Target;
            public float Duration;
            public TsAnimationKind Kind;
            public Array<float> Samples;
            public Array<float3> Samples3;
            public TsWrapMode3 PreWrapModes;
            public TsWrapMode3 PostWrapModes;
        }

        public void Pack<V>(ref Builder<V> builder, ref Packed root, int sampleRate, System.Collections.Generic.Dictionary<Transform, int> targetLookup) where V : unmanaged
        {
            // The target is stored as an index so the packed data holds no managed reference; -1
            // marks a null lookup or a transform missing from it.
            if (targetLookup != null && targetLookup.TryGetValue(Target.transform, out var targIndex))
            {
                root.Target = targIndex;
            }
            else
            {
                root.Target = -1;
            }
            root.Duration = Duration;
            root.Kind = Kind;

            switch (Kind)
            {
                case TsAnimationKind.Position:
                case TsAnimationKind.RotationEuler:
                case TsAnimationKind.Scale:
                    {
                        // A channel without a curve keeps the struct default, which is Clamp, for
                        // both its wrap modes.
                        var preWrapModes = new TsWrapMode3();
                        var postWrapModes = new TsWrapMode3();

                        var dur = Duration;
                        // Allows one sample per 1/sampleRate seconds plus one for the end point.
                        // For example, dur 1.0 at 30 Hz gives 31 samples, and dur 0.5 at 25 Hz
                        // gives 12 + 1 = 13 samples, because 12.5 is truncated.
                        var sampleCount = (int)(dur * sampleRate) + 1;
                        // Dividing by sampleCount - 1 puts sample 0 at t = 0 and the last near t =
                        // dur: 0.5/12 ≈ 0.0417 s in the second example. When dur is 0 there is a
                        // single sample and this is NaN, but only t = 0 is evaluated before t
                        // grows.
                        var sampleDur = dur / (sampleCount - 1);

                        var bufferRef = builder.Allocate(ref root.Samples3, sampleCount);
                        // Zero-filling first leaves every component without a curve at 0 in each
                        // sample.
                        bufferRef.Fill(new float3());

                        if (ChannelX != null)
                        {
                            PackAnimationToSamples(bufferRef, TsChannelId.X, ChannelX, sampleCount, sampleDur);
                            preWrapModes.ChannelX = ConvertWrapMode(ChannelX.preWrapMode, DefaultWrapMode);
                            postWrapModes.ChannelX = ConvertWrapMode(ChannelX.postWrapMode, DefaultWrapMode);
                        }

                        if (ChannelY != null)
                        {
                            PackAnimationToSamples(bufferRef, TsChannelId.Y, ChannelY, sampleCount, sampleDur);
                            preWrapModes.ChannelY = ConvertWrapMode(ChannelY.preWrapMode, DefaultWrapMode);
                            postWrapModes.ChannelY = ConvertWrapMode(ChannelY.postWrapMode, DefaultWrapMode);
                        }

                        if (ChannelZ != null)
                        {
                            PackAnimationToSamples(bufferRef, TsChannelId.Z, ChannelZ, sampleCount, sampleDur);
                            preWrapModes.ChannelZ = ConvertWrapMode(ChannelZ.preWrapMode, DefaultWrapMode);
                            postWrapModes.ChannelZ = ConvertWrapMode(ChannelZ.postWrapMode, DefaultWrapMode);
                        }

                        // A w channel means x, y and z hold a quaternion's components: each sample
                        // becomes its Euler angles in degrees, kept within 180 of the sample before,
                        // so the lerp between samples takes the short way.
                        if (ChannelW != null)
                        {
                            // Time advances by the same repeated addition as in
                            // PackAnimationToSamples, so W is evaluated at exactly the times used
                            // for x, y and z.
                            var t = 0.0f;
                            for (var i = 0; i < sampleCount; i++)
                            {
                                ref var sample = ref bufferRef.ElementRef(i);
                                // Quaternion takes its components in x, y, z, w order, and
                                // eulerAngles returns degrees in the range 0 to 360.
                                float3 euler = new Quaternion(sample.x, sample.y, sample.z, ChannelW.Evaluate(t)).eulerAngles;
                                // For example, a previous sample of 350 and a new value of 10 give
                                // round(340/360) = 1, so the sample becomes 370 rather than
                                // jumping back by 340.
                                sample = i == 0 ? euler : euler + math.round((bufferRef[i - 1] - euler) / 360f) * 360f;
                                t += sampleDur;
                            }
                        }

                        root.PreWrapModes = preWrapModes;
                        root.PostWrapModes = postWrapModes;
                        break;
                    }

                // Only channel X is sampled, so any Y, Z or W curve on a Float set is ignored.
                case TsAnimationKind.Float:
                    {
                        var preWrapModes = new TsWrapMode3();
                        var postWrapModes = new TsWrapMode3();

                        var dur = Duration;
                        var sampleCount = (int)(dur * sampleRate) + 1;
                        // As above, the last sample lands on t = dur, where the player reads it.
                        var sampleDur = dur / (sampleCount - 1);

                        var bufferRef = builder.Allocate(ref root.Samples, sampleCount);
                        bufferRef.Fill(0.0f);

                        if (ChannelX != null)
                        {
                            PackAnimationToSamples(bufferRef, ChannelX, sampleCount, sampleDur);
                            preWrapModes.ChannelX = ConvertWrapMode(ChannelX.preWrapMode, DefaultWrapMode);
                            postWrapModes.ChannelX = ConvertWrapMode(ChannelX.postWrapMode, DefaultWrapMode);
                        }

                        root.PreWrapModes = preWrapModes;
                        root.PostWrapModes = postWrapModes;
                        break;
                    }

                // Sets built by TsAnimationClip never have Unknown kind, because its constructor
                // skips those bindings.
                case TsAnimationKind.Unknown:
                default:
                    throw new Exception("cannot pack unknown curve type");
            }
        }

        /// <summary>
        /// Writes one float3 component in place, indexed by the channel id cast to int; Pack passes
        /// only X, Y or Z here. Sample i is taken at i × sampleDuration, built up by addition.
        /// </summary>
        static void PackAnimationToSamples(NativeArray<float3> output, TsChannelId channelId, AnimationCurve curve, int sampleCount, float sampleDuration)
        {
            var t = 0.0f;
            for (var i = 0; i < sampleCount; i++)
            {
                output.ElementRef(i)[(int)channelId] = curve.Evaluate(t);
                t += sampleDuration;
            }
        }

        static void PackAnimationToSamples(NativeArray<float> output, AnimationCurve curve, int sampleCount, float sampleDuration)
        {
            var t = 0.0f;
            for (var i = 0; i < sampleCount; i++)
            {
                output[i] = curve.Evaluate(t);
                t += sampleDuration;
            }
        }

        static float CurveDuration(AnimationCurve curve)
        {
            return curve == null ? 0.0f : curve.keys[curve.keys.Length - 1].time;
        }
    }
}
