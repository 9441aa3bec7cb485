// The BuilderScene's GM overlay and what its GM blocks take clicks with. GmOverlayManager on an object of its own (it
// turns its object off once faded out, and Tab as GM or a block placer turns it on): its post-process volume, whose
// profile holds the GMOverlayEffect it blends in, and its appear curve (easing in and out over the fade's 0 to 1). The
// GM block prefab (BuilderScene.GmBlocks) on the GM-only layer the overlay adds to the camera's culling mask, with its
// marker's menu (GMBlockButtonMarker: rename, link, fetch players; the block menu adds delete) and the in-game GUI body
// the GM's right click finds it by: a box over its stacked pieces (three of 0.52 from 0.4 up), on a body of the In-game
// Gui layer whose point of interest is the block.
using TaleSpire.GameMaster.Blocks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using static Start.SceneBuild;

namespace Start
{
    public static class BuilderSceneGm
    {
        public static void Build(GameObject hub)
        {
            GameObject overlay = Object("GmOverlay", null, typeof(PostProcessVolume), typeof(GmOverlayManager));
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.settings.Add(ScriptableObject.CreateInstance<GMOverlayEffect>());
            overlay.GetComponent<PostProcessVolume>().sharedProfile = profile;
            Set(overlay.GetComponent<GmOverlayManager>(), "_appearCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)));

            var block = Field<GMDataBlockBase>(Get<GmBlockManager>(hub), "_prefab");
            GameObject go = block.gameObject;
            go.layer = GmOverlayManager._LAYER_GMONLY;
            Set(go.AddComponent<GMBlockButtonMarker>(), "_base", block);
            var box = go.AddComponent<BounceBoxCollider>();
            Set(box, "_center", new float3(0f, 0.9f, 0f));
            Set(box, "_size", new float3(0.7f, 1.8f, 0.7f));
            var body = go.AddComponent<BouncePhysicsBody>();
            Set(body, "_target", block);
            Set(body, "_physicsLayer", Layer("In-game Gui"));
        }
    }
}
