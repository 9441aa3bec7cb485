using Bounce.Animation;
using Bounce.Unmanaged;

namespace Spaghet.VM
{
    /// <summary>
    /// The asset resources a script reads while it runs: its animation clips, inline curves and
    /// mesh sets. The editor's asset form (TsAsset.Packed) and the loaded pack's form
    /// (TsAssetResources.Packed) both give them, so Eval runs a script over either.
    /// </summary>
    public interface IScriptResources
    {
        NativeRefView<TsAnimationClip.Packed> AnimationClips { get; }
        NativeRefView<TsAnimationSequenceSet.Packed> InlineCurves { get; }
        NativeRefView<MultiMeshSet.Packed> MeshSets { get; }
    }
}
