// _BoardToolManager: the BoardToolManager with every board tool on a child of its own (the manager finds a tool as the
// first component of its type under it), the default tool current and the default expander tool, and its build plane
// (a BuildPlane with the QuadGridHandler of its grid, which fades in straight over a second). Each tool holds what its
// code reads: its indicators (hidden until shown), the query filters of the layers their names give, the creature tools'
// navigation capsule (a KinematicCharacterMotor on the tile, prop and board mat layers), the selection tool's volume,
// the ruler shapes (sphere, cone) and the photo mode rig with its panel. Key moves ease straight to the next cell
// with a hop of 0.25 half way.
using System;
using TaleSpire.GameMaster.Blocks;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        static GameObject BoardTools()
        {
            GameObject root = Object("_BoardToolManager", null, typeof(BoardToolManager));
            var manager = root.GetComponent<BoardToolManager>();
            Transform t = root.transform;
            Set(manager, "_buildPlane", BuildPlane(t));
            Set(manager, "_moveToMask", Query("Tile", "Props", "Board Mat"));

            var defaultTool = Tool<DefaultBoardTool>(t);
            Set(defaultTool, "_GMSelectionMask", Query("In-game Gui"));
            Set(defaultTool, "_diceQuery", Query("Dice"));
            Set(manager, "_currentBoardTool", defaultTool);
            Set(manager, "_expanderBoardTool", Tool<ExpanderDefaultBoardTool>(t));
            foreach (Type type in new[]
            {
                typeof(DefaultCameraBoardTool), typeof(ExpandedUIBoardTool), typeof(DisableBoardTool), typeof(DefaultBuildingTool),
                typeof(ChatInputBoardTool), typeof(AddLinkBoardTool), typeof(DragAndDropBoardTool), typeof(FloorBoardTool),
                typeof(LibrarySamplerBoardTool), typeof(PropToCreatureBoardTool), typeof(DiceMenuBoardTool),
                typeof(CreatureMenuBoardTool), typeof(GMBlockInteractMenuBoardTool), typeof(GMHideVolumeMenuBoardTool),
                typeof(InteractiveGameObjectMenuBoardTool), typeof(InteractivePlaceableMenuBoardTool),
            })
                Object(type.Name, t, type);
            CreatureMenu(root.GetComponentInChildren<CreatureMenuBoardTool>());

            var tiles = Tool<TileBuilderBoardTool>(t);
            Set(tiles, "_tileLayerMask", Query("Tile"));
            Set(tiles, "_pointSelectionLayerMask", Query("Tile", "Board Mat", "Props"));
            Set(tiles, "_indicator", Object("Indicator", tiles.transform).transform);
            Set(tiles, "_arrowIndicator", Marker("ArrowIndicator", tiles.transform));
            Set(tiles, "_previewShader", Shader.Find("Preview"));

            var props = Tool<PropPlaceBoardTool>(t);
            Set(props, "_tileMatQueryFilter", Query("Tile", "Board Mat", "Props"));
            Set(props, "_indicator", Marker("Indicator", props.transform).transform);
            Set(props, "_arrowIndicator", Marker("ArrowIndicator", props.transform));

            Set(Tool<PickPlacableBoardTool>(t), "_selectionMask", Query("Tile", "Props"));

            var slabs = Tool<SlabBuilderBoardTool>(t);
            Set(slabs, "_buildIndicator", Marker("BuildIndicator", slabs.transform).transform);
            Set(slabs, "_arrowIndicator", Marker("ArrowIndicator", slabs.transform));
            Set(slabs, "_slabCamera", Object("SlabCamera", slabs.transform, typeof(Camera)).GetComponent<Camera>());
            Set(slabs, "_slabCamUI", Marker("SlabCameraUI", slabs.transform));

            var buildPlane = Tool<BuildPlaneTool>(t);
            Set(buildPlane, "_indicator", Marker("Indicator", buildPlane.transform));

            var selection = Tool<TilesSelectionBoardTool>(t);
            Set(selection, "_volume", Volume(selection.transform));
            Tool<GMCreateHideVolumeBoardTool>(t);
            Set(Tool<GMEditHideVolumeBoardTool>(t), "_gmOnlyQuery", Query("In-game Gui"));

            var spawner = Tool<CreatureSpawnerBoardTool>(t);
            Set(spawner, "_dropIndicator", Object("DropIndicator", spawner.transform).transform);
            Set(spawner, "_tileAndMatQuery", Query("Tile", "Board Mat", "Props"));

            var move = Tool<CreatureMoveBoardTool>(t);
            Set(move, "_nav", Nav(move.transform));
            Set(move, "_lineIcon", new Sprite { name = "Line" });
            Set(move, "_indicator", Object("Indicator", move.transform).transform);
            Set(move, "_startIndicator", Object("StartIndicator", move.transform).transform);
            Set(move, "_creatureQuery", Query("Creature"));

            var keyMove = Tool<CreatureKeyMoveBoardTool>(t);
            Set(keyMove, "_moveTransition", Linear());
            Set(keyMove, "_verticalMoveTransition", Hop(0.25f));
            Set(keyMove, "_flyingTransition", Linear());
            Set(keyMove, "_verticalFlyingTransition", Hop(0.25f));
            Set(keyMove, "_nav", Nav(keyMove.transform));

            var teleport = Tool<CreatureTeleportBoardTool>(t);
            Set(teleport, "_teleportIndicator", Marker("TeleportIndicator", teleport.transform));
            Set(teleport, "_teleportTargetIndicator", Marker("TeleportTargetIndicator", teleport.transform));
            Set(teleport, "_ghostShader", Shader.Find("Ghost"));
            Set(teleport, "tileQueryFilter", Query("Tile", "Board Mat", "Props"));

            Set(Tool<TurnQueueEditBoardTool>(t), "_creatureMask", Query("Creature"));
            Set(Tool<DiceBoardTool>(t), "_diceRayCastLayers", Query("Tile", "Board Mat", "Props"));

            BlockPlacer<MarkerGMBlockPlacerBoardTool>(t);
            BlockPlacer<AtmosphereGMBlockPlacerBoardTool>(t);
            BlockPlacer<CinematicGMBlockPlacerBoardTool>(t);

            PhotoModeRig(Tool<PhotoModeBoardTool>(t), Tool<CinemaBoardTool>(t));

            var ruler = Tool<RulerBoardTool>(t);
            Set(ruler, "_indicatorPrefabs", new RulerIndicator[] { SphereRuler(ruler.transform), ConeRuler(ruler.transform) });
            return root;
        }

        /// <summary>
        /// The photo mode rig, on the photo tool's object, which the photo and cinema tools take (the cutscene sequencer's
        /// manager takes it from the cinema tool; the UI scene gives the cinema tool its sequencer). PhotoMode (off until
        /// photo mode begins): the grid camera's root, translator, tilt and position (it zooms from 4 to 40 units back,
        /// t² as the board camera, tilts 20° to 80° and widens from 40° to 60°), the free, cine and ortho cameras' roots
        /// and tilts, the camera with its post layer and shaker, and the run camera the cinema tool moves along a shot.
        /// Its GUI on a canvas of its own (closed until a tool opens it): the post volume, the sliders (a UI_SliderText
        /// under each), knobs and dropdowns, their listeners the GUI's setters, set in the prefab.
        /// </summary>
        static void PhotoModeRig(PhotoModeBoardTool photos, CinemaBoardTool cinema)
        {
            var photoMode = UiObject("PhotoMode", photos.transform, typeof(PhotoMode)).GetComponent<PhotoMode>();
            Transform p = photoMode.transform;
            Transform gridRoot = Object("GridCamRoot", p).transform;
            Set(photoMode, "gridCamRoot", gridRoot);
            Set(photoMode, "gridCamTranslator", Object("Translator", gridRoot).transform);
            Set(photoMode, "gridCamTilt", Object("Tilt", Field<Transform>(photoMode, "gridCamTranslator")).transform);
            Set(photoMode, "gridCamPosition", Object("Position", Field<Transform>(photoMode, "gridCamTilt")).transform);
            Set(photoMode, "gridCamMouseWheelSpeedMultiplier", 1f);
            Set(photoMode, "gridCamMinZoomPos", new Unity.Mathematics.float3(0f, 0f, -4f));
            Set(photoMode, "gridCamMaxZoomPos", new Unity.Mathematics.float3(0f, 0f, -40f));
            Set(photoMode, "gridCamZoomCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 2f)));
            Set(photoMode, "gridCamMinTilt", 20f);
            Set(photoMode, "gridCamMaxTilt", 80f);
            Set(photoMode, "gridCamMinFov", 40f);
            Set(photoMode, "gridCamMaxFov", 60f);
            Set(photoMode, "gridRotationSpeed", 90f);
            Transform freeRoot = Object("FreeCamRoot", p).transform;
            Set(photoMode, "freeCamRoot", freeRoot);
            Set(photoMode, "freeTilt", Object("Tilt", freeRoot).transform);
            Set(photoMode, "freeCamSpeed", 5f);
            Transform cineRoot = Object("CineCamRoot", p).transform;
            Set(photoMode, "cineCamRoot", cineRoot);
            Set(photoMode, "cineTilt", Object("Tilt", cineRoot).transform);
            Transform orthoRoot = Object("OrthoCamRoot", p).transform;
            Set(photoMode, "orthoCamRoot", orthoRoot);
            Set(photoMode, "orthoCamTilt", Object("Tilt", orthoRoot).transform);
            GameObject cameraObject = Object("PhotoCamera", p, typeof(Camera), typeof(PostProcessLayer), typeof(TS_CameraShaker));
            var camera = cameraObject.GetComponent<Camera>();
            Set(photoMode, "camera", camera);
            GameObject circle = Object("GridCircleIndicator", p, typeof(MeshRenderer));
            Set(photoMode, "gridCircleIndicator", circle);

            GameObject guiObject = UiObject("PhotoModeGUI", photos.transform, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(GUIPhotoMode));
            guiObject.SetActive(false);
            var gui = guiObject.GetComponent<GUIPhotoMode>();
            Transform g = guiObject.transform;
            Set(gui, "camera", camera);
            Set(gui, "postLayer", cameraObject.GetComponent<PostProcessLayer>());
            Set(gui, "canvas", guiObject.GetComponent<Canvas>());
            Set(gui, "graphicsRayCaster", guiObject.GetComponent<GraphicRaycaster>());
            Set(gui, "photoMode", photoMode);
            Set(gui, "_gridCamCircleIndicatorRenderer", circle.GetComponent<MeshRenderer>());
            Set(gui, "volume", Object("Volume", g, typeof(PostProcessVolume)).GetComponent<PostProcessVolume>());
            Set(gui, "uiFocusDistance", UiScene.Slider("FocusDistance", g, gui.SetFocusDistance, 0.1f, 100f));
            Set(gui, "uiAperture", UiScene.Slider("Aperture", g, gui.SetAperture, 0.05f, 32f));
            Set(gui, "uiExposure", UiScene.Slider("Exposure", g, gui.SetExposure, 0f, 2f));
            Set(gui, "uiFov", UiScene.Slider("FieldOfView", g, gui.SetFieldOfView, 1f, 179f));
            Set(gui, "uiVignette", UiScene.Slider("Vignette", g, gui.SetVignette));
            Set(gui, "uiChromAbr", UiScene.Slider("ChromaticAberration", g, gui.SetChromaticAberration));
            Set(gui, "fogMultiplerSlider", UiScene.Slider("Fog", g, gui.SetFogDensity, 0f, 2f));
            Set(gui, "postEffectAmountKnob", UiScene.Slider("EffectAmount", g, gui.SetPostEffectWeight));
            Set(gui, "daytimeKnob", UiScene.Knob("TimeOfDay", g, gui.SetDayTime, null));
            Set(gui, "sunDirKnob", UiScene.Knob("SunDirection", g, gui.SetSunDirection, null));
            Set(gui, "skyCycleDropdown", UiScene.Dropdown<UI_AtmosphereSkyDropdown>("DayCycle", g));
            Set(gui, "effectDropdown", UiScene.Dropdown<UI_AtmosphereEffectDropdown>("Effect", g));
            Set(gui, "tabsParent", UiObject("Tabs", g).transform);
            Fill(gui, 0);
            UiScene.Values(photoMode.gameObject);
            UiScene.Values(guiObject);

            Set(photos, "photoMode", photoMode);
            Set(photos, "gui", gui);
            cinema.photoMode = photoMode;
            cinema.gui = gui;
            cinema.cameraShaker = cameraObject.GetComponent<TS_CameraShaker>();
            cinema.runCamTransform = Object("RunCam", p).transform;
            cinema.captureCamTransform = camera.transform;
        }

        static T Tool<T>(Transform parent) where T : BoardTool => Object(typeof(T).Name, parent, typeof(T)).GetComponent<T>();

        static BuildPlane BuildPlane(Transform parent)
        {
            var plane = Object("BuildPlane", parent, typeof(BuildPlane)).GetComponent<BuildPlane>();
            GameObject grid = Object("Grid", plane.transform, typeof(MeshRenderer), typeof(QuadGridHandler));
            grid.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Grid" };
            Set(grid.GetComponent<QuadGridHandler>(), "_fadeCurve", Linear());
            Set(plane, "_gridHandler", grid.GetComponent<QuadGridHandler>());
            return plane;
        }

        /// <summary>The capsule a creature tool steers (off until a move enables it).</summary>
        static CreatureNavigationController Nav(Transform parent)
        {
            GameObject go = Marker("Nav", parent);
            var capsule = go.AddComponent<BounceCapsuleCollider>();
            var motor = go.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            motor.Capsule = capsule;
            Set(motor, "_collidableLayers", Query("Tile", "Board Mat", "Props"));
            var nav = go.AddComponent<CreatureNavigationController>();
            Set(nav, "_motor", motor);
            Set(nav, "_findLedgeMask", Query("Tile", "Props"));
            return nav;
        }

        /// <summary>A box volume a tool drags out (hidden until a selection is made), its body's point of interest itself.</summary>
        static TaleVolume Volume(Transform parent) => SceneBuild.Volume(Marker("Volume", parent));

        /// <summary>A GM block placer: its circle indicator and the block it shows where the block goes (its three
        /// pieces: cinematic, atmosphere, marker), both hidden until the tool begins.</summary>
        static void BlockPlacer<T>(Transform parent) where T : GMBlockPlacerBoardTool
        {
            T tool = Tool<T>(parent);
            Set(tool, "_circleIndicator", Marker("CircleIndicator", tool.transform).transform);
            GameObject block = Marker("Block", tool.transform);
            block.AddComponent<GMDataBlockBase>();
            var pieces = new Transform[3];
            string[] names = { "Cinematic", "Atmosphere", "Marker" };
            for (int i = 0; i < pieces.Length; i++) pieces[i] = Marker(names[i], block.transform).transform;
            Set(block.GetComponent<GMDataBlockBase>(), "_blocks", pieces);
            Set(tool, "_GMBlock", block.GetComponent<GMDataBlockBase>());
            Set(tool, "_tileAndMatQuery", Query("Tile", "Board Mat", "Props"));
        }

        /// <summary>The sphere ruler (kept under the ruler tool's inactive prefabs): a centre and an edge handle joined
        /// by a line, the sphere centred on the first; it grows in and spins up along straight curves.</summary>
        static RulerIndicator SphereRuler(Transform parent)
        {
            GameObject go = Object("SphereRuler", SceneBuild.Prefabs(parent), typeof(SphereRulerIndicator));
            var sphere = Marker("Sphere", go.transform).AddComponent<IndicatorSphere>();
            Set(sphere, "innerCircle", Object("InnerCircle", sphere.transform).transform);
            Set(sphere, "spinningCircle", Object("SpinningCircle", sphere.transform).transform);
            Set(sphere, "animScaleCurve", Linear());
            Set(sphere, "animSpinCurve", Linear());
            Set(sphere, "animSecondScaleCurve", Linear());
            Set(sphere, "_gridDecal", GridDecal(sphere.transform));
            var ruler = go.GetComponent<SphereRulerIndicator>();
            Set(ruler, "_sphere", sphere);
            Set(ruler, "_handles", Handles(go.transform));
            Set(ruler, "_lineIndicator", Line(go.transform));
            Set(ruler, "_radiusIcon", new Sprite { name = "Radius" });
            return ruler;
        }

        /// <summary>The cone ruler: its tip and end handles joined by a line, and the cone (its mesh made from an empty
        /// reference mesh, its cap's material cut to the angle), which grows in along straight curves.</summary>
        static RulerIndicator ConeRuler(Transform parent)
        {
            GameObject go = Object("ConeRuler", SceneBuild.Prefabs(parent), typeof(ConeRulerIndicator));
            GameObject coneObject = Marker("Cone", go.transform);
            coneObject.AddComponent<MeshFilter>();
            coneObject.AddComponent<MeshRenderer>();
            var cone = coneObject.AddComponent<IndicatorCone>();
            var cap = Object("SphereCap", cone.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            cap.sharedMaterial = new Material((Shader)null) { name = "ConeCap" };
            Set(cone, "_sphereCapRenderer", cap);
            Set(cone, "referenceMesh", new Mesh { name = "Cone" });
            Set(cone, "mat", new Material((Shader)null) { name = "Cone" });
            Set(cone, "_lenghtCurve", Linear());
            Set(cone, "_amountCurve", Linear());
            Set(cone, "_gridDecal", GridDecal(cone.transform));
            var ruler = go.GetComponent<ConeRulerIndicator>();
            Set(ruler, "_cone", cone);
            Set(ruler, "_handles", Handles(go.transform));
            Set(ruler, "_lineIndicator", Line(go.transform));
            Set(ruler, "_spriteLine", new Sprite { name = "Line" });
            Set(ruler, "_spriteAngle", new Sprite { name = "Angle" });
            return ruler;
        }

        static Transform[] Handles(Transform parent) =>
            new[] { Marker("Handle0", parent).transform, Marker("Handle1", parent).transform };

        static LineIndicator Line(Transform parent)
        {
            var line = Marker("Line", parent).AddComponent<LineIndicator>();
            Set(line, "_linePrefab", Object("LinePiece", SceneBuild.Prefabs(line.transform)).transform);
            return line;
        }

        static Decal GridDecal(Transform parent)
        {
            var decal = Object("GridDecal", parent, typeof(Decal)).GetComponent<Decal>();
            decal.m_Material = new Material((Shader)null) { name = "Grid" };
            return decal;
        }
    }
}
