// The BuilderScene, loaded when a campaign is joined: the board's singletons on one SingletonHub (GameMaster tells the
// campaign session that the builder scene is in), with physics and assets set up before the board's managers. The
// mouse manager's object holds the event system it makes current; the camera's trigger box is a box collider.
using Bounce.Physics;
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
                typeof(CutsceneManager),
                typeof(AtmosphereManager),
                typeof(ViewPointManager),
                typeof(ZoneStatusVisualizer),
                typeof(GlobalShaderData));
            Get<MouseManager>(hub).gameObject.AddComponent<EventSystem>();
            var camera = Get<CameraController>(hub);
            Set(camera, "_triggerBox", Object("TriggerBox", camera.transform, typeof(BoxCollider), typeof(CameraTriggerOccluder)).GetComponent<CameraTriggerOccluder>());
        }
}
}
