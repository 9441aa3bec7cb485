// The BuilderScene, loaded when a campaign is joined: the board's singletons on one SingletonHub (GameMaster tells the
// campaign session that the builder scene is in; PlayMode holds the free roam, turn based and cutscene modes), with
// physics and assets set up before the board's managers. The mouse manager's object holds the event system it makes
// current; the camera's trigger box is a box collider. The camera rig is as the controller moves it (CameraRig). The
// asset loader's dummy asset is a blank prefab with empty resources; the board mat has a ground, one colour and a
// collider that rays from the mouse hit; the atmosphere asset lists two day cycles and two effects (the defaults first; fixed ids, so a board saves them), and
// the atmosphere's applier turns a sun light. The hide volumes and the GM blocks are hired from item prefabs into a
// root, and pooled under a pool. The board tools are an instance of the board tool manager's prefab (Start/Prefabs).
using Bounce.BlobAssets;
using Bounce.Physics;
using Bounce.TaleSpire.AssetManagement;
using TaleSpire.Atmosphere;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Serialization;
using Bounce.Tinting;
using Runtime.Scripts;
using TaleSpire.GameMaster.Blocks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using static Start.SceneBuild;

namespace Start
{
    public static partial class BuilderScene
    {
        public static void Build()
        {
            GameObject hub = Hub("Builder",
                typeof(BouncePhysics),
                typeof(StandalonePhysicsDriver),
                typeof(AssetLoadManager),
                typeof(PlaceableManager),
                typeof(PlaceableLightManager),
                typeof(BoardSessionManager),
                typeof(BoardSyncManager),
                typeof(GameMaster),
                typeof(MovableManager),
                typeof(CreatureManager),
                typeof(CreaturePresenter),
                typeof(DiceManager),
                typeof(DumbHostLink),
                typeof(BoardBuilder),
                typeof(BoardMatManager),
                typeof(BoardWaterManager),
                typeof(BoardNavigationManager),
                typeof(CameraController),
                typeof(MouseManager),
                typeof(PixelPickingManager),
                typeof(FogMaskManager),
                typeof(FogMesherManager),
                typeof(LineOfSightManager),
                typeof(HideVolumeManager),
                typeof(GmBlockManager),
                typeof(MarkerManager),
                typeof(GmRequestManager),
                typeof(GmSyncUploadManager),
                typeof(SectorDownloadManager),
                typeof(CreatureTintingManager),
                typeof(InitiativeManager),
                typeof(PlayMode),
                typeof(CutsceneManager),
                typeof(PartyManager),
                typeof(AtmosphereManager),
                typeof(ViewPointManager),
                typeof(ZoneStatusVisualizer),
                typeof(GlobalShaderData));
            Get<MouseManager>(hub).gameObject.AddComponent<EventSystem>();
            ResourcePrefabs.DiceManagerValues(Get<DiceManager>(hub));
            ResourcePrefabs.CreatureNames(Get<CreaturePresenter>(hub));
            var camera = Get<CameraController>(hub);
            Set(Get<AssetLoadManager>(hub), "_dummyAssetPrototype", DummyAsset());
            var mat = Get<BoardMatManager>(hub);
            Set(mat, "_ground", Object("Ground", mat.transform).transform);
            Set(mat, "_colliderTransform", MatCollider(mat));
            Set(mat, "_matColor", new[] { Color.gray });
            Set(mat, "_matSecondColor", new[] { Color.black });
            Set(mat, "_boardMaterial", new Material((Shader)null));
            Set(camera, "_boardMatt", mat);
            CameraRig(camera);
            ScreenGrab(camera);
            var atmosphere = Get<AtmosphereManager>(hub);
            var applier = Object("AtmosphereApplier", atmosphere.transform, typeof(AtmosphereApplier)).GetComponent<AtmosphereApplier>();
            var sun = Object("Sun", applier.transform, typeof(Light)).GetComponent<Light>();
            sun.type = LightType.Directional;
            Set(applier, "_sun", sun);
            Set(atmosphere, "_applier", applier);
            HideVolumes(Get<HideVolumeManager>(hub));
            GmBlocks(Get<GmBlockManager>(hub));
            BuilderSceneGm.Build(hub);
            Field<AtmosphereAsset>(Get<AtmosphereManager>(hub), "_assetReference").DayCycleData.AddRange(new[] {
                new DayCycleData { Name = "Default", GUID = "6f1d2c3a-0b4e-4d5f-8a61-7c2e9b0d1a01" },
                new DayCycleData { Name = "Overcast", GUID = "6f1d2c3a-0b4e-4d5f-8a61-7c2e9b0d1a02" } });
            Field<AtmosphereAsset>(Get<AtmosphereManager>(hub), "_assetReference").EffectData.AddRange(new[] {
                new EffectData { Name = "Default", GUID = "6f1d2c3a-0b4e-4d5f-8a61-7c2e9b0d1e01" },
                new EffectData { Name = "Warm", GUID = "6f1d2c3a-0b4e-4d5f-8a61-7c2e9b0d1e02" } });
            UnityEngine.Object.Instantiate(Resources.Load("_BoardToolManager"));
            Set(camera, "_triggerBox", Object("TriggerBox", camera.transform, typeof(BoxCollider), typeof(CameraTriggerOccluder)).GetComponent<CameraTriggerOccluder>());
        }

        /// <summary>
        /// The camera rig as CameraController moves it: its own object on the ground at the target's x and z, the rotator
        /// at the camera height turning about up, the tilt looking down (40°, the least tilt, which the first rotation
        /// clamps to), and the camera held back along the tilt's -z between the zoom positions (4 to 40 units; the
        /// default play area is 30 wide), its field of view going from 40° to 60° as it zooms out. The zoom curve is
        /// t² (fine steps close to the ground); the point transition (over its 1 s) and the look-at ease in and out. The
        /// query filters hit the layers their names give.
        /// </summary>
        static void CameraRig(CameraController controller)
        {
            Transform rotator = Object("CamRotator", controller.transform).transform;
            Transform tilt = Object("Tilt", rotator).transform;
            tilt.localRotation = Quaternion.Euler(40f, 0f, 0f);
            GameObject camera = Object("Camera", tilt, typeof(Camera));
            Set(controller, "_camRotator", rotator);
            Set(controller, "_tiltTransform", tilt);
            Set(controller, "_camTransform", camera.transform);
            Set(controller, "_camera", camera.GetComponent<Camera>());
            Set(controller, "_minZoomPos", new Vector3(0f, 0f, -4f));
            Set(controller, "_maxZoomPos", new Vector3(0f, 0f, -40f));
            Set(controller, "_minFov", 40f);
            Set(controller, "_maxFov", 60f);
            Set(controller, "_zoomCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 2f)));
            Set(controller, "_cameraPointTransitionCurve", EaseInOut());
            Set(controller, "_lookAtCurve", EaseInOut());
            Set(controller, "_creatureLayer", Query("Creature"));
            Set(controller, "_tileQuery", Query("Tile"));
            Set(controller, "_explorerQuery", Query("Explorer"));
            // The cut box (off until the camera turns it on; the photo and cinema tools turn it off): its volume's
            // collider, put under the camera's point along the rotator.
            var cut = Object("CutBox", controller.transform, typeof(CutVolume)).GetComponent<CutVolume>();
            Set(cut, "_volumeCollider", Object("Volume", cut.transform, typeof(BoxCollider)).GetComponent<BoxCollider>());
            Set(cut, "_rotator", rotator);
            Set(cut, "_target", controller.transform);
            Set(controller, "_occluderBox", cut);
        }

        static AnimationCurve EaseInOut() => new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));

        /// <summary>
        /// A static body on the board mat layer whose point of interest is the mat (the camera's rays take a hit on it as
        /// the board): a box over the default play area (30 by 30), its top at the ground.
        /// </summary>
        static Transform MatCollider(BoardMatManager mat)
        {
            GameObject go = Object("Collider", mat.transform, typeof(BounceBoxCollider), typeof(BouncePhysicsBody));
            Set(go.GetComponent<BounceBoxCollider>(), "_center", new float3(0f, -0.5f, 0f));
            Set(go.GetComponent<BounceBoxCollider>(), "_size", new float3(30f, 1f, 30f));
            var body = go.GetComponent<BouncePhysicsBody>();
            Set(body, "_target", mat);
            Set(body, "_isStatic", true);
            Set(body, "_physicsLayer", Layer("Board Mat"));
            return go.transform;
        }

        /// <summary>
        /// The hide volume item prefab: its TaleVolume with the volume box, a box collider on a body of the in-game GUI
        /// layer whose point of interest is the item (a GM's tool picks the item from it), and the six face handles
        /// (+x, +y, +z, -x, -y, -z), each an in-game GUI button of scale 1 (1.2 hovered).
        /// </summary>
        static void HideVolumes(HideVolumeManager manager)
        {
            GameObject item = Object("HideVolumeItem", Prefabs(manager.transform), typeof(HideVolumeItem));
            TaleVolume taleVolume = Volume(Object("TaleVolume", item.transform), item.GetComponent<HideVolumeItem>());
            Set(item.GetComponent<HideVolumeItem>(), "_taleVolume", taleVolume);
            Set(manager, "_prefab", item.GetComponent<HideVolumeItem>());
            Set(manager, "_rootParent", Object("Root", manager.transform).transform);
            Set(manager, "_poolParent", Object("Pool", manager.transform).transform);
        }

        /// <summary>The GM block prefab: its three stacked pieces (cinematic, atmosphere, marker), hidden until a block
        /// holds one; the blocks are hired into a root and pooled under a pool.</summary>
        static void GmBlocks(GmBlockManager manager)
        {
            GameObject block = Object("GmBlock", Prefabs(manager.transform), typeof(GMDataBlockBase));
            var pieces = new Transform[3];
            string[] names = { "Cinematic", "Atmosphere", "Marker" };
            for (int i = 0; i < pieces.Length; i++)
            {
                pieces[i] = Object(names[i], block.transform).transform;
                pieces[i].gameObject.SetActive(false);
            }
            Set(block.GetComponent<GMDataBlockBase>(), "_blocks", pieces);
            Set(manager, "_prefab", block.GetComponent<GMDataBlockBase>());
            Set(manager, "_root", Object("Root", manager.transform).transform);
            Set(manager, "_pool", Object("Pool", manager.transform).transform);
        }

        /// <summary>The dummy asset prefab (kept out of play): a TsAssetResources with one blank renderer, whose packed data is empty.</summary>
        static unsafe GameObject DummyAsset()
        {
            GameObject prefab = Object("DummyAsset");
            prefab.SetActive(false);
            var resources = prefab.AddComponent<TsAssetResources>();
            // One renderer, as every asset has one: a blank mesh and material (the empty packed data places nothing that draws it).
            var renderer = (AssetMeshRenderer)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AssetMeshRenderer));
            renderer.Mesh = new Mesh();
            renderer.Material = new Material((Shader)null);
            resources.SubAssetRenderInfo = new[] { renderer };
            resources.LightPrototypes = new TsLight[0];
            var writer = new MemoryBinaryWriter();
            using (var builder = new BlobBuilder(Allocator.Temp))
            {
                builder.ConstructRoot<TsAssetResources.Packed>();
                using var blob = builder.CreateBlobAssetReference<TsAssetResources.Packed>(Allocator.Persistent);
                writer.Write(blob);
            }
            var bytes = new byte[writer.Length];
            System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)writer.Data, bytes, 0, bytes.Length);
            writer.Dispose();
            var data = new ClassicallySerializableBlobAsset();
            Set(data, "_data", bytes);
            Set(resources, "_data", data);
            return prefab;
        }
    }
}
