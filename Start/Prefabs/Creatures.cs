// The creature prefabs. Character (CreatureBoardAsset with its Creature) and CharacterPreview (CreaturePreviewBoardAsset)
// are movables: the root holds the capsule and base sphere colliders the movable sizes (the creature's on its physics body
// of the creature layer, whose point of interest is the creature), then the container (scaled and tilted), the pickup
// offset, the visual at head height turned so that the rotator's z is up (a creature turns about its rotator's z), the
// rotator, and under it the model root and the base holder with the base loader, both turned back upright. The flying
// indicator (base, rod, cap) stands under the root; the hooks (head with the tongue, hit, spell, torch) under the
// pickup offset. The creature attacks with the Attack timeline (see Assets.cs). A piece is lifted 0.25 over a quarter second when picked up, tilts up to 10° when hit, rises by its
// flying offset as it starts to fly, and a resize eases straight. CreatureTorch is a point light; PlayerFocusPoint and
// MovableHandle carry their PhotonView.
using UnityEngine;
using static Start.SceneBuild;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        static GameObject Character()
        {
            var attack = Resources.Load<ActionTimeline>("ActionTimelines/Attack");
            GameObject root = Movable<CreatureBoardAsset>("Character", out Transform offset, out Transform rotator);
            var asset = root.GetComponent<CreatureBoardAsset>();
            var creature = root.AddComponent<Creature>();
            var body = root.AddComponent<BouncePhysicsBody>();
            Set(body, "_target", asset);
            Set(body, "_physicsLayer", Layer("Creature"));
            Set(asset, "_physBody", body);
            asset.CreatureSelectionLayer = Layer("Creature");
            Set(asset, "_creatureRoot", Upright("CreatureRoot", rotator));
            Transform baseHolder = Upright("BaseHolder", rotator);
            Set(asset, "_baseHolderTransform", baseHolder);
            Set(asset, "_baseLoader", Object("BaseLoader", baseHolder, typeof(AssetLoader)).GetComponent<AssetLoader>());
            Transform head = Object("HookHead", offset).transform;
            Set(asset, "_hookHead", head);
            Set(asset, "_hookHitTarget", Object("HookHitTarget", offset).transform);
            Set(asset, "_hookSpellCast", Object("HookSpellCast", offset).transform);
            Set(asset, "_hookTorch", Object("HookTorch", offset).transform);
            Set(asset, "_scaleTransitionCurve", Linear());
            GameObject indicator = Object("Indicator", root.transform, typeof(MeshRenderer), typeof(IndicatorGlowfader));
            Set(asset, "_indicator", indicator.transform);

            Set(creature, "_ownerIndicator", new System.Collections.Generic.List<IndicatorGlowfader> { indicator.GetComponent<IndicatorGlowfader>() });
            Set(creature, "_tongue", Object("Tongue", head).transform);
            Set(creature, "_audioHitBoardHard", Sound("HitBoardHard"));
            Set(creature, "_baseGlowMaterial", new Material((Shader)null) { name = "BaseGlow" });
            Set(creature, "_animator", root.AddComponent<Animator>());
            Set(creature, "_attackPlayable", attack);
            return root;
        }

        static GameObject CharacterPreview()
        {
            GameObject root = Movable<CreaturePreviewBoardAsset>("CharacterPreview", out _, out Transform rotator);
            var preview = root.GetComponent<CreaturePreviewBoardAsset>();
            Set(preview, "_creatureLoaderRoot", Upright("CreatureRoot", rotator));
            Set(preview, "_baseLoader", Object("BaseLoader", Upright("BaseHolder", rotator), typeof(AssetLoader)).GetComponent<AssetLoader>());
            return root;
        }

        static GameObject Movable<T>(string name, out Transform offset, out Transform rotator) where T : MovableBoardAsset
        {
            GameObject root = Object(name, null, typeof(T), typeof(BounceCapsuleCollider), typeof(BounceSphereCollider));
            var movable = root.GetComponent<T>();
            GameObject container = Object("Container", root.transform);
            offset = Object("MovableOffset", container.transform).transform;
            Transform visual = Object("Visual", offset).transform;
            visual.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            rotator = Object("Rotator", visual).transform;
            Set(movable, "_container", container);
            Set(movable, "movableOffset", offset);
            movable.Visual = visual;
            movable.Rotator = rotator;
            Set(movable, "_flyingIndicator", FlyingIndicator(root.transform, out Renderer[] renderers));
            Set(movable, "_pickableIndicatorRenderers", renderers);
            Set(movable, "_pickupCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f)));
            movable._hitCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 10f), new Keyframe(0.5f, 0f));
            Set(movable, "_startFlyingCurve", Linear());
            Set(movable, "_audioHitBoard", Sound("HitBoard"));
            Set(movable, "_audioHitBoardHard", Sound("HitBoardHard"));
            Set(movable, "_tileAndMatQuery", Query("Tile", "Board Mat", "Props"));
            Set(movable, "_creatureQuery", Query("Creature"));
            return root;
        }

        /// <summary>A child of the rotator turned back so that its y is up.</summary>
        static Transform Upright(string name, Transform rotator)
        {
            Transform t = Object(name, rotator).transform;
            t.localRotation = Quaternion.Euler(90f, 0f, 0f);
            return t;
        }

        /// <summary>The marker under a lifted or flying piece: the bases and rod it scales, found on the ground below
        /// (tiles, props, board mat).</summary>
        static FlyingIndicator FlyingIndicator(Transform parent, out Renderer[] renderers)
        {
            var indicator = Object("FlyingIndicator", parent, typeof(FlyingIndicator)).GetComponent<FlyingIndicator>();
            GameObject top = Object("TopBase", indicator.transform, typeof(MeshRenderer));
            GameObject bottom = Object("BottomBase", indicator.transform, typeof(MeshRenderer));
            Set(indicator, "topBase", top.transform);
            Set(indicator, "bottomBase", bottom.transform);
            Set(indicator, "scaleRodTransform", Object("Rod", indicator.transform).transform);
            Set(indicator, "capTransform", Object("Cap", indicator.transform).transform);
            Set(indicator, "_indicatorQueryFilter", Query("Tile", "Board Mat", "Props"));
            renderers = new Renderer[] { top.GetComponent<MeshRenderer>(), bottom.GetComponent<MeshRenderer>() };
            Set(indicator, "_blockRenderers", renderers);
            return indicator;
        }

        /// <summary>
        /// The creatures' name labels the builder scene's CreaturePresenter hires: each a UI item with the name text and
        /// the link mark (shown when the creature has a link), hired into the name layer (a canvas).
        /// </summary>
        public static void CreatureNames(CreaturePresenter presenter)
        {
            GameObject layer = UiObject("CreatureNames", presenter.transform, typeof(Canvas));
            var label = UiObject("Name", SceneBuild.Prefabs(presenter.transform), typeof(NameAndLinkFactoryItemBehaviour)).GetComponent<NameAndLinkFactoryItemBehaviour>();
            Set(label, "_name", UiObject("Text", label.transform, typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>());
            Set(label, "_link", Marker("Link", label.transform));
            var labels = new FactoryInspectorSetup<NameAndLinkFactoryItemBehaviour>();
            Set(labels, "prefab", label);
            Set(labels, "parent", layer.transform);
            Set(labels, "poolParent", SceneBuild.Prefabs(presenter.transform));
            Set(presenter, "_textFactory", labels);
            Set(presenter, "_textLayer", layer);
        }

        static GameObject CreatureTorch()
        {
            GameObject torch = Object("CreatureTorch", null, typeof(Light));
            torch.GetComponent<Light>().type = LightType.Point;
            return torch;
        }

        static GameObject PlayerFocusPoint() =>
            Object("PlayerFocusPoint", null, typeof(PhotonView), typeof(Runtime.Scripts.Board.Sync.PlayerFocusPoint));

        static GameObject MovableHandle() => Object("MovableHandle", null, typeof(PhotonView), typeof(MovableHandle));
    }
}
