/*
 * Checks blob assets and animation packing. BuildBlobBytes builds a small Root blob and writes it
 * out as bytes. AssetHolding places those bytes in a ClassicallySerializableBlobAsset, the way a
 * loaded asset would hold them. The first three tests read the data back through references and
 * views, check that wrong types and empty data are refused, and check that the data survives a
 * JSON save made after it was read. The last three pack animation clips and curves with a BSR
 * builder, then read the packed root at the byte offset that CompleteRaw returns.
 */
using Bounce.Animation;
using Bounce.BlobAssets;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Entities.Serialization;
using Xunit;

namespace Tests.Bounce006
{
    public class BlobTests
    {
        /// <summary>
        /// The layout every blob test reads back: Id 7, three floats, and the strings "one" and
        /// "two".
        /// </summary>
        struct Root
        {
            public int Id;
            public BlobArray<float> Values;
            public BlobArray<BlobString> Names;
        }

        /// <summary>
        /// Fill sets all three values to 2.5, then index 2 is overwritten, giving [2.5, 2.5, 9].
        /// The builder and the blob are disposed once each has been used. The writer is disposed by
        /// `using` only when the method exits, so the Span copies its first Length bytes into a
        /// managed array while that buffer is still alive.
        /// </summary>
        static unsafe byte[] BuildBlobBytes()
        {
            var b = new BlobBuilder(Allocator.Temp);
            ref var root = ref b.ConstructRoot<Root>();
            root.Id = 7;
            var vals = b.Allocate(ref root.Values, 3);
            vals.Fill(2.5f);
            vals[2] = 9f;
            b.ConstructStringArray(ref root.Names, new[] { "one", "two" });
            var blob = b.CreateBlobAssetReference<Root>(Allocator.Persistent);
            b.Dispose();
            using var w = new MemoryBinaryWriter();
            w.Write(blob);
            blob.Dispose();
            return new System.Span<byte>(w.Data, w.Length).ToArray();
        }

        /// <summary>
        /// The bytes go straight into the private `_data` field, so no public API call runs first.
        /// </summary>
        static ClassicallySerializableBlobAsset AssetHolding(byte[] data)
        {
            // The engine's serializer fills the private field; the test does the same.
            var asset = new ClassicallySerializableBlobAsset();
            typeof(ClassicallySerializableBlobAsset).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(asset, data);
            return asset;
        }

        [Fact]
        public void BlobAssetBuiltReadsBackThroughViews()
        {
            var asset = AssetHolding(BuildBlobBytes());
            Assert.True(asset.TryGetBlobAssetReference<Root>(out var blobRef));
            // A second request on the same asset must also succeed and read the same Id.
            Assert.True(asset.TryGetBlobAssetReference<Root>(out var again));
            Assert.Equal(7, again.Value.Id);

            var view = blobRef.TakeView();
            Assert.Equal(7, view.Value.Id);
            var values = view.Value.Values.TakeView();
            Assert.Equal(new[] { 2.5f, 2.5f, 9f }, values.ToArray());
            // TakeView(index) views a single element; index 2 is the 9 written after Fill.
            Assert.Equal(9f, view.Value.Values.TakeView(2).Value);
            var names = view.Value.Names.TakeView();
            Assert.Equal("two", names[1].ToString());
            Assert.Equal("one", view.Value.Names.TakeView(0).ToString());
            Assert.Equal(new[] { "one", "two" }, names.ToArrayOfStrings());
            Assert.Equal("two", names.ToArrayOfViews()[1].ToString());
        }

        [Fact]
        public void BlobAssetRefusesOtherTypeAndEmptyData()
        {
            var asset = AssetHolding(BuildBlobBytes());
            Assert.True(asset.TryGetBlobAssetReference<Root>(out _));
            // Asking for int instead of Root is refused, and the out reference is left not
            // created. A zero-length byte array is refused as well.
            Assert.False(asset.TryGetBlobAssetReference<int>(out var other));
            Assert.False(other.IsCreated);
            Assert.False(AssetHolding(new byte[0]).TryGetBlobAssetReference<Root>(out _));
        }

        [Fact]
        public void BlobAssetSavedAgainAfterAccessKeepsItsData()
        {
            var asset = AssetHolding(BuildBlobBytes());
            // The asset is read before it is saved, so the check is that reading does not lose
            // what the next save writes.
            Assert.True(asset.TryGetBlobAssetReference<Root>(out _));
            // The engine tells a receiver before it saves it.
            (asset as UnityEngine.ISerializationCallbackReceiver)?.OnBeforeSerialize();
            // A JSON round trip builds a new asset from the saved form.
            var saved = UnityEngine.JsonUtility.FromJson<ClassicallySerializableBlobAsset>(UnityEngine.JsonUtility.ToJson(asset));
            Assert.True(saved.TryGetBlobAssetReference<Root>(out var blobRef));
            Assert.Equal(7, blobRef.Value.Id);
            Assert.Equal("two", blobRef.Value.Names.TakeView(1).ToString());
        }

        [Fact]
        public void AClipWithAQuaternionWCurvePacksItsPositionCurve()
        {
            // Root/Door hierarchy. The same curve, 0 to 2 over one second, is bound to Door's
            // local position x and to its rotation w only.
            var root = new UnityEngine.GameObject("Root");
            new UnityEngine.GameObject("Door").transform.SetParent(root.transform);
            var clip = new UnityEngine.AnimationClip();
            var curve = new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0, 0), new UnityEngine.Keyframe(1, 2));
            foreach (var property in new[] { "m_LocalPosition.x", "m_LocalRotation.w" })
                UnityEditor.AnimationUtility.SetEditorCurve(clip, new UnityEditor.EditorCurveBinding { path = "Door", type = typeof(UnityEngine.Transform), propertyName = property }, curve);

            ref var packed = ref BSR.Builder<TsAnimationClip.Packed>.Create(Allocator.Temp, out var builder);
            new TsAnimationClip(root.transform, clip).Pack(ref builder, ref packed, null);
            // The packed clip must hold two sequence sets.
            Assert.Equal(2, packed.SequenceSets.Length);
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public unsafe void AClipKeyedWithQuaternionsPacksItsRotationAsEulerDegrees()
        {
            var root = new UnityEngine.GameObject("Root");
            new UnityEngine.GameObject("Door").transform.SetParent(root.transform);
            // A frame rate of 2 over keys at 0 s and 1 s gives the three samples read below. Each
            // quaternion component is keyed linearly from the -20° rotation to the +20° rotation.
            var clip = new UnityEngine.AnimationClip { frameRate = 2 };
            UnityEngine.Quaternion from = UnityEngine.Quaternion.Euler(0, -20, 0), to = UnityEngine.Quaternion.Euler(0, 20, 0);
            foreach (var (axis, a, b) in new[] { ("x", from.x, to.x), ("y", from.y, to.y), ("z", from.z, to.z), ("w", from.w, to.w) })
                UnityEditor.AnimationUtility.SetEditorCurve(clip, new UnityEditor.EditorCurveBinding { path = "Door", type = typeof(UnityEngine.Transform), propertyName = "m_LocalRotation." + axis },
                    new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0, a), new UnityEngine.Keyframe(1, b)));

            ref var packing = ref BSR.Builder<TsAnimationClip.Packed>.Create(Allocator.Temp, out var builder);
            new TsAnimationClip(root.transform, clip).Pack(ref builder, ref packing, null);
            // CompleteRaw returns the blob together with the byte offset of its root, so the root
            // is reached as the blob pointer plus rootByte.
            using var blob = builder.CompleteRaw(Allocator.Temp, out uint rootByte);
            ref var samples = ref UnsafeUtility.AsRef<TsAnimationClip.Packed>((byte*)blob.GetUnsafePtr() + rootByte).SequenceSets[0].Samples3;
            // -20, 0 and 20 degrees about y, each within 180 of the one before for the player's lerp.
            Assert.Equal(340f, samples[0].y, 2); Assert.Equal(360f, samples[1].y, 2); Assert.Equal(380f, samples[2].y, 2);
            // Only y turns; at the last sample x and z stay 0.
            Assert.Equal(0f, samples[2].x, 2); Assert.Equal(0f, samples[2].z, 2);
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public unsafe void AFloatCurvePacksItsEndValueLast()
        {
            // A single float channel on X rises from 0 to 90 within 0.1 s, with the default wrap
            // mode.
            var set = new TsAnimationSequenceSet(null, TsAnimationKind.Float, UnityEngine.WrapMode.Default);
            set.SetChannel(new UnityEngine.AnimationCurve(new UnityEngine.Keyframe(0, 0), new UnityEngine.Keyframe(0.1f, 90)), TsChannelId.X);
            ref var packing = ref BSR.Builder<TsAnimationSequenceSet.Packed>.Create(Allocator.Temp, out var builder);
            set.Pack(ref builder, ref packing, 60, null);
            using var blob = builder.CompleteRaw(Allocator.Temp, out uint rootByte);
            ref var samples = ref UnsafeUtility.AsRef<TsAnimationSequenceSet.Packed>((byte*)blob.GetUnsafePtr() + rootByte).Samples;
            // The final packed sample must equal the last key, 90, to two decimals.
            Assert.Equal(90f, samples[samples.Length - 1], 2);
        }
    }
}
