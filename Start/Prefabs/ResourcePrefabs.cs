// The prefabs the game loads by path (Resources.Load, [SingletonResource], PhotonNetwork.Instantiate), made in code
// as the scenes are (SceneBuild): the objects, components and serialized fields a prefab file would hold, with the
// values the code reads; nothing is drawn. The start registers a builder per path; the Resources stand-in builds the
// prefab on its first load and keeps it as the one asset at that path. The materials loaded by path are the stand-in's
// blank materials. The sounds the prefabs play are blank audio events (nothing is played).
using System;
using UnityEngine;
using UnityEngine.LowLevel;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        public static void Register()
        {
            PlayerLoop.RegisterPrefabBuilder("_BoardToolManager", BoardTools);
            PlayerLoop.RegisterPrefabBuilder("Character", Character);
            PlayerLoop.RegisterPrefabBuilder("CharacterPreview", CharacterPreview);
            PlayerLoop.RegisterPrefabBuilder("CreatureTorch", CreatureTorch);
            PlayerLoop.RegisterPrefabBuilder("PlayerFocusPoint", PlayerFocusPoint);
            PlayerLoop.RegisterPrefabBuilder("MovableHandle", MovableHandle);
            PlayerLoop.RegisterPrefabBuilder("TilePreview", () => Preview<TilePreviewBoardAsset>("TilePreview"));
            PlayerLoop.RegisterPrefabBuilder("PropPreview", () => Preview<PropPreviewBoardAsset>("PropPreview"));
            PlayerLoop.RegisterPrefabBuilder("DiceManager/_DiceManager", DiceManager);
            foreach (int sides in DieSides)
                PlayerLoop.RegisterPrefabBuilder("numbered1D" + sides, () => Die(sides));
            PlayerLoop.RegisterPrefabBuilder("_EffectManager", EffectManager);
            PlayerLoop.RegisterPrefabBuilder("_Photobooth", Photobooth);
            PlayerLoop.RegisterPrefabBuilder("Icons/_Icons", Icons);
            ActionTimelines();
        }

        static AudioEvent Sound(string name)
        {
            var sound = ScriptableObject.CreateInstance<AudioEvent>();
            sound.name = name;
            return sound;
        }

        /// <summary>A marker object, hidden until the code shows it.</summary>
        static GameObject Marker(string name, Transform parent)
        {
            GameObject marker = SceneBuild.Object(name, parent);
            marker.SetActive(false);
            return marker;
        }

        /// <summary>0 at 0 to 1 at 1, straight.</summary>
        static AnimationCurve Linear() => new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));

        /// <summary>0 at 0 and at 1, the given height half way (a hop).</summary>
        static AnimationCurve Hop(float height) =>
            new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, height), new Keyframe(1f, 0f));
    }
}
