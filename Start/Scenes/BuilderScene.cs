// The BuilderScene, loaded when a campaign is joined: the board's singletons on one SingletonHub (GameMaster tells the
// campaign session that the builder scene is in), with physics and assets set up before the board's managers. The
// mouse manager's object holds the event system it makes current; the camera's trigger box is a box collider. The asset
// loader's dummy asset is a blank prefab with empty resources; the board mat has a ground, a collider and one colour;
// the atmosphere asset lists one day cycle and one effect (the defaults). The board tool manager (not a hub singleton)
// holds the default tool, the current one.
using Bounce.BlobAssets;
using Bounce.Physics;
using Bounce.TaleSpire.AssetManagement;
using TaleSpire.Atmosphere;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Serialization;
using Bounce.Tinting;
using Runtime.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using static Start.SceneBuild;

namespace Start
{
    public static class BuilderScene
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
                typeof(SectorUploadManager),
                typeof(CreatureUploadManager),
                typeof(CreatureTintingManager),
                typeof(InitiativeManager),
                typeof(PlayMode),
                typeof(CutsceneManager),
                typeof(AtmosphereManager),
                typeof(ViewPointManager),
                typeof(ZoneStatusVisualizer),
                typeof(GlobalShaderData));
            Get<MouseManager>(hub).gameObject.AddComponent<EventSystem>();
            var camera = Get<CameraController>(hub);
            Set(Get<AssetLoadManager>(hub), "_dummyAssetPrototype", DummyAsset());
            var mat = Get<BoardMatManager>(hub);
            Set(mat, "_ground", Object("Ground", mat.transform).transform);
            Set(mat, "_colliderTransform", Object("Collider", mat.transform).transform);
            Set(mat, "_matColor", new[] { Color.gray });
            Set(mat, "_matSecondColor", new[] { Color.black });
            Set(mat, "_boardMaterial", new Material((Shader)null));
            Set(camera, "_boardMatt", mat);
            Field<AtmosphereAsset>(Get<AtmosphereManager>(hub), "_assetReference").DayCycleData.Add(
                new DayCycleData { Name = "Default", GUID = System.Guid.NewGuid().ToString() });
            Field<AtmosphereAsset>(Get<AtmosphereManager>(hub), "_assetReference").EffectData.Add(
                new EffectData { Name = "Default", GUID = System.Guid.NewGuid().ToString() });
            GameObject tools = Object("BoardToolManager", null, typeof(BoardToolManager));
            Set(tools.GetComponent<BoardToolManager>(), "_currentBoardTool", Object("DefaultBoardTool", tools.transform, typeof(DefaultBoardTool)).GetComponent<DefaultBoardTool>());
            Set(camera, "_triggerBox", Object("TriggerBox", camera.transform, typeof(BoxCollider), typeof(CameraTriggerOccluder)).GetComponent<CameraTriggerOccluder>());
        }

        /// <summary>The dummy asset prefab (kept out of play): a TsAssetResources whose packed data is empty.</summary>
        static unsafe GameObject DummyAsset()
        {
            GameObject prefab = Object("DummyAsset");
            prefab.SetActive(false);
            var resources = prefab.AddComponent<TsAssetResources>();
            resources.SubAssetRenderInfo = new AssetMeshRenderer[0];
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
