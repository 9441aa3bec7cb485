/*
 * Turns an editor AnimationClip into a list of sequence sets, one per target GameObject and
 * animation kind, and writes them into an unmanaged packed blob. The constructor walks the clip's
 * curve bindings and resolves each binding's path below the animator's transform to a child
 * object. It maps the property name to a kind and channel, then files the curve under the matching
 * set, creating the set on first use. Bindings whose path or property can't be resolved are
 * dropped. Pack comes after construction: it allocates one packed entry per set and passes each
 * set the clip's sample rate and the transform-to-index lookup.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using BSR;
using Bounce.Unmanaged;

namespace Bounce.Animation
{
    public sealed class TsAnimationClip
    {
        public string IdStr;
        public string Name;
        /// <summary>
        /// Taken from clip.frameRate by an int cast, which truncates, so 29.97 becomes 29; every
        /// set samples its curves at this rate when packed.
        /// </summary>
        public int SampleRate;

        /// <summary>
        /// Kept in the order sets are first needed; GetSequenceSet searches it linearly, and the
        /// capacity of 5 is only a starting size.
        /// </summary>
        List<TsAnimationSequenceSet> SequenceSets;

        public TsAnimationClip(Transform animatorTransform, AnimationClip clip)
        {
            SequenceSets = new List<TsAnimationSequenceSet>(5);
            SampleRate = (int)clip.frameRate;

            // GetCurveBindings lists the clip's float curves, which are the only ones looked at
            // here.
            var bindings = AnimationUtility.GetCurveBindings(clip);
            foreach(var bind in bindings)
            {
                //Find target for this sequenceset 
                var target = GetAnimTargetFromPath(animatorTransform, bind.path);
                if (target == null) continue;

                var (animKind, channelId) = GetAnimInfoPair(bind.propertyName);
                if (animKind == TsAnimationKind.Unknown) continue;

                // The clip-wide wrap mode becomes the set's fallback for any curve whose own pre
                // or post wrap mode is Default.
                var sequenceSet = GetSequenceSet(target, animKind, clip.wrapMode);
                // A later binding with the same target, kind and channel replaces the curve stored
                // by an earlier one.
                sequenceSet.SetChannel(AnimationUtility.GetEditorCurve(clip, bind), channelId);
            }
        }

        TsAnimationSequenceSet GetSequenceSet(GameObject target, TsAnimationKind kind, WrapMode defaultWrapMode)
        {
            // A set is matched on target and kind together, so the position and scale curves of
            // one object land in two separate sets.
            var idx = SequenceSets.FindIndex(x => x.Target == target && x.Kind == kind);

            if(idx == -1) 
            {
                var newSequenceSet = new TsAnimationSequenceSet(target, kind, defaultWrapMode);
                SequenceSets.Add(newSequenceSet);
                return newSequenceSet;
            }
            else
            {
                return SequenceSets[idx];
            }
        }

        public struct Packed
        {
            public Array<TsAnimationSequenceSet.Packed> SequenceSets;
        }

        /// <summary>
        /// Space for every set is allocated before any is filled, and set i is packed into slot i,
        /// so the packed order follows SequenceSets.
        /// </summary>
        public void Pack<V>(ref Builder<V> builder, ref Packed root, Dictionary<Transform, int> targetLookup) where V : unmanaged
        {
            var sequenceSetCount = SequenceSets.Count;

            var buffer = builder.Allocate(ref root.SequenceSets, sequenceSetCount);
            for (int i = 0; i < sequenceSetCount; i++)
            {
                SequenceSets[i].Pack(ref builder, ref buffer.ElementRef(i), SampleRate, targetLookup);
            }
        }
        /// <summary>
        /// Follows the slash-separated path one child name at a time with Transform.Find, starting
        /// at the animator root; the first missing segment returns null.
        /// </summary>
        public static GameObject GetAnimTargetFromPath(Transform animatorRoot, string path)
        {
            string[] pathSegments = path.Split ('/');
            Transform t = animatorRoot.transform;
            for(int i = 0; i < pathSegments.Length; ++i) {
                t = t.Find(pathSegments[i]);
                if(t == null)
                    return null;
            }
            return t.gameObject;
        }

        /// <summary>
        /// Splits a property name such as "m_LocalPosition.y" on dots and reads the prefix and
        /// suffix, so that example gives Position with channel Y; any unmatched name gives Unknown
        /// with NA, which the constructor skips. Float is never returned from here.
        /// </summary>
        static (TsAnimationKind KindOut, TsChannelId ChannelId) GetAnimInfoPair(string propStr)
        {
            if (string.IsNullOrWhiteSpace(propStr))
                return (TsAnimationKind.Unknown, TsChannelId.NA);

            var splitStrs = propStr.Split('.');
            switch (splitStrs[0])
            {
                case "m_LocalPosition":
                    switch (splitStrs[1])
                    {
                        case "x": return (TsAnimationKind.Position, TsChannelId.X);
                        case "y": return (TsAnimationKind.Position, TsChannelId.Y);
                        case "z": return (TsAnimationKind.Position, TsChannelId.Z);
                    }
                    break;
                // All three rotation property names map to Euler rotation and are keyed by their
                // x, y or z suffix. Only the quaternion's m_LocalRotation has a w, and a set with a
                // w channel is turned from quaternion into Euler angles when packed.
                case "m_LocalRotation":
                case "localEulerAngles":
                case "localEulerAnglesRaw":
                    switch (splitStrs[1])
                    {
                        case "x": return (TsAnimationKind.RotationEuler, TsChannelId.X);
                        case "y": return (TsAnimationKind.RotationEuler, TsChannelId.Y);
                        case "z": return (TsAnimationKind.RotationEuler, TsChannelId.Z);
                        case "w": return (TsAnimationKind.RotationEuler, TsChannelId.W);
                    }
                    break;
                case "m_LocalScale":
                    switch (splitStrs[1])
                    {
                        case "x": return (TsAnimationKind.Scale, TsChannelId.X);
                        case "y": return (TsAnimationKind.Scale, TsChannelId.Y);
                        case "z": return (TsAnimationKind.Scale, TsChannelId.Z);
                    }
                    break;
            }
            return (TsAnimationKind.Unknown, TsChannelId.NA);
        }
    }
}
