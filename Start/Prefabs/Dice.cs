// The dice. A die's prefab is at its resource path, numbered1D<sides> for the sides a dice link may ask for (4, 6, 8, 10,
// 12, 20, 100): the Die (its path, its name D<sides>, a blank icon, its renderer with the normal and GM materials, blank
// sounds) with its PhotonView, its physics body (dynamic, a 0.4 box, on the dice layer, its point of interest the die)
// and one face per side, valued 1 to <sides>, each a number text 0.2 out from the centre, the faces spread evenly
// over the sphere of directions (the face that points up is the result). DiceManager/_DiceManager holds the
// DiceManager with its PhotonView: dice are held on the held dice layer and thrown on the dice layer, and their stop
// sound is blank.
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using static Start.SceneBuild;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        public static readonly int[] DieSides = { 4, 6, 8, 10, 12, 20, 100 };

        static GameObject Die(int sides)
        {
            string path = "numbered1D" + sides;
            GameObject root = Object(path, null, typeof(PhotonView), typeof(Die), typeof(MeshRenderer), typeof(BounceBoxCollider), typeof(BouncePhysicsBody));
            var die = root.GetComponent<Die>();
            var body = root.GetComponent<BouncePhysicsBody>();
            Set(body, "_target", die);
            Set(body, "_physicsLayer", Layer("Dice"));
            Set(body, "_isKinematic", false);
            Set(root.GetComponent<BounceBoxCollider>(), "_size", new float3(0.4f));
            Set(die, "_resource", path);
            Set(die, "_dieName", "D" + sides);
            Set(die, "_diceIcon", new Texture2D(1, 1) { name = "D" + sides });
            Set(die, "dieRenderer", root.GetComponent<MeshRenderer>());
            Set(die, "normalMaterial", new Material((Shader)null) { name = "Die" });
            Set(die, "gmMaterial", new Material((Shader)null) { name = "GmDie" });
            Set(die, "_hitDice", Sound("HitDice"));
            Set(die, "_hitSurface", Sound("HitSurface"));
            Set(die, "_lightUp", Sound("LightUp"));
            for (int i = 0; i < sides; i++)
            {
                // Evenly spread directions (a golden-angle spiral from top to bottom).
                float y = 1f - (2f * i + 1f) / sides;
                float r = math.sqrt(1f - y * y), angle = i * 2.39996323f;
                var direction = new Vector3(r * math.cos(angle), y, r * math.sin(angle));
                GameObject face = Object("Face" + (i + 1), root.transform, typeof(TextMeshPro));
                face.transform.localPosition = direction * 0.2f;
                face.GetComponent<TextMeshPro>().text = (i + 1).ToString();
                die._icons.Add(new Die.Icon { _value = i + 1, _direction = direction, _go = face, _textMesh = face.GetComponent<TextMeshPro>() });
            }
            return root;
        }

        static GameObject DiceManager()
        {
            GameObject root = Object("_DiceManager", null, typeof(PhotonView), typeof(DiceManager));
            DiceManagerValues(root.GetComponent<DiceManager>());
            return root;
        }

        /// <summary>What the DiceManager's prefab holds (the builder scene's DiceManager holds the same).</summary>
        public static void DiceManagerValues(DiceManager manager)
        {
            Set(manager, "_pickupPhysicsLayer", Layer("Held Dice"));
            Set(manager, "_throwPhysicsLayer", Layer("Dice"));
            Set(manager, "_diceStopped", Sound("DiceStopped"));
        }
    }
}
