// The other prefabs by path. TilePreview and PropPreview: the preview with the container its loaders fill. _EffectManager:
// the one effect the code plays, CircleDust (a blank object, removed after 2 s). _Photobooth: its camera and background
// quad (hidden). Icons/_Icons: an icon collection whose default icon (a blank texture and sprite) stands for every name.
// ActionTimelineDatabase (a ScriptableObject asset, filled when the builders are registered): the Attack timeline, a
// prefab of its own (ActionTimelines/Attack: its director with an empty timeline), which creatures attack with.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using static Start.SceneBuild;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        static GameObject Preview<T>(string name) where T : Component
        {
            GameObject root = Object(name, null, typeof(T));
            Set(root.GetComponent<T>(), "_container", Object("Container", root.transform));
            return root;
        }

        static GameObject EffectManager()
        {
            GameObject root = Object("_EffectManager", null, typeof(EffectManager));
            var effect = new EffectManager.Effect { Name = "CircleDust", Prefab = Object("CircleDust", SceneBuild.Prefabs(root.transform)), Lifetime = 2f };
            Set(root.GetComponent<EffectManager>(), "_effects", new List<EffectManager.Effect> { effect });
            return root;
        }

        static GameObject Photobooth()
        {
            GameObject root = Object("_Photobooth", null, typeof(Photobooth));
            Set(root.GetComponent<Photobooth>(), "_camera", Object("Camera", root.transform, typeof(Camera)).GetComponent<Camera>());
            Set(root.GetComponent<Photobooth>(), "_backgroundQuad", Marker("BackgroundQuad", root.transform));
            return root;
        }

        static GameObject Icons()
        {
            GameObject root = Object("_Icons", null, typeof(Icons));
            var collection = ScriptableObject.CreateInstance<IconsCollection>();
            collection.defaultIcon = new IconsCollection.IconItem { icon = new Texture2D(1, 1), sprite = new Sprite(), name = "default" };
            Set(root.GetComponent<Icons>(), "_iconCollection", collection);
            return root;
        }

        static GameObject AttackTimeline()
        {
            GameObject root = Object("Attack", null, typeof(PlayableDirector), typeof(ActionTimeline));
            root.GetComponent<PlayableDirector>().playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
            var timeline = root.GetComponent<ActionTimeline>();
            timeline.DisplayName = "Attack";
            timeline.IconName = "Attacks";
            return root;
        }

        static void ActionTimelines()
        {
            PlayerLoop.RegisterPrefabBuilder("ActionTimelines/Attack", AttackTimeline);
            Set(Resources.Load<ActionTimelineDatabase>("ActionTimelineDatabase"), "_actions",
                new List<ActionTimeline> { Resources.Load<ActionTimeline>("ActionTimelines/Attack") });
            Emotes();
        }
    }
}
