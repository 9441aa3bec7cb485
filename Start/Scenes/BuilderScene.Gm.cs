// The BuilderScene's GM overlay and what its GM blocks take clicks with. GmOverlayManager on an object of its own (it
// turns its object off once faded out, and Tab as GM or a block placer turns it on): its post-process volume, whose
// profile holds the GMOverlayEffect it blends in, and its appear curve (easing in and out over the fade's 0 to 1). The
// GM block prefab (BuilderScene.GmBlocks) on the GM-only layer the overlay adds to the camera's culling mask, with its
// marker's menu (GMBlockButtonMarker: rename, link, fetch players; the block menu adds delete), and on each of its
// stacked pieces (0.52 high, from 0.4 up) a box on a body of the In-game Gui layer, there while the piece shows: the
// marker's point of interest is the block (the GM's right click and the link tool find it by it), the cinematic's and
// the atmosphere's their in-game GUI, whose click (a right tap on it while the overlay is on) presses the piece's menu
// (GMBlockButtonCinematic: open; GMBlockButtonAtmosphere: apply, edit; each with delete).
using TaleSpire.GameMaster.Blocks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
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
            block.gameObject.layer = GmOverlayManager._LAYER_GMONLY;
            Set(block.gameObject.AddComponent<GMBlockButtonMarker>(), "_base", block);
            Transform[] pieces = Field<Transform[]>(block, "_blocks");
            Body(pieces[2].gameObject, block);
            Button(pieces[0].gameObject, block, pieces[0].gameObject.AddComponent<GMBlockButtonCinematic>().ButtonPress);
            Button(pieces[1].gameObject, block, pieces[1].gameObject.AddComponent<GMBlockButtonAtmosphere>().ButtonPress);
        }

        /// <summary>A piece's box (0.52 high from its foot, 0.7 wide) on a body of the In-game Gui layer whose point of
        /// interest is the target.</summary>
        static void Body(GameObject piece, Component target)
        {
            var box = piece.AddComponent<BounceBoxCollider>();
            Set(box, "_center", new float3(0f, 0.26f, 0f));
            Set(box, "_size", new float3(0.7f, 0.52f, 0.7f));
            var body = piece.AddComponent<BouncePhysicsBody>();
            Set(body, "_target", target);
            Set(body, "_physicsLayer", Layer("In-game Gui"));
        }

        /// <summary>A piece with its menu (of the block's piece): an in-game GUI, on its layer, whose click calls the menu's
        /// ButtonPress with the button tapped (1, the right, opens the menu), and the piece's body whose point of interest
        /// it is.</summary>
        static void Button(GameObject piece, GMDataBlockBase block, UnityAction<int> press)
        {
            Set(press.Target, "_base", block);
            piece.layer = BoardToolManager.InGameGUIInteractor._INGAMEGUI_LAYER;
            var gui = piece.AddComponent<InGameGUI>();
            var click = new InGameGUI.InGameGUIEvent();
            click.AddListener(press);
            Set(gui, "OnClick", click);
            Body(piece, gui);
        }
    }
}
