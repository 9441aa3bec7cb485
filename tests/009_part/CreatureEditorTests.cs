/*
 * Tests that drive the creature editor window through its menu item and its GUI, then check the
 * creature file it writes or the state it loads. Each test starts from an editor scope and a scene
 * view set up in the constructor, and from a scene tools prefab that is filled in once with child
 * objects and target infos. OpenWithModel and OpenEmpty open the window; Read parses a saved file
 * back; OlderFile builds a CreatureModV2 file in memory. The loading tests use that in-memory
 * file, and the saving tests read back the file the SAVE button writes into the project folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bounce.Unmanaged;
using BSR;
using Unity.Collections;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The creature editor, opened from its menu in a temp project, builds a creature file from a small model.</summary>
    [Collection("Editor")]
    public class CreatureEditorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own scope; its
        /// ProjectPath is where saved files are looked for, and Dispose releases it.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope(true);

        public CreatureEditorTests()
        {
            // A scene view is opened and recorded as the last active one before each test, and
            // Dispose sets it back to null.
            SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
            SetUpSceneToolsPrefab();
        }

        public void Dispose()
        {
            _editor.Dispose();
            SceneView.lastActiveSceneView = null;
        }

        /// <summary>
        /// The prefab the editor instantiates (not written here): the scene tools with a child object for each
        /// object they refer to (a photo booth with its camera and light among them), and height markers 3 units
        /// up and just below the base.
        /// </summary>
        internal static void SetUpSceneToolsPrefab()
        {
            var prefab = Resources.Load<GameObject>("CreatureModSceneTools");
            // Resources.Load returns the same loaded asset to every test, so the component is
            // added and filled only the first time.
            if (prefab.GetComponent<CreatureModSceneTools>() != null) return;
            var tools = prefab.AddComponent<CreatureModSceneTools>();
            GiveChildren(tools);
            tools.MaxHeightMarker.position = new Vector3(0, 3, 0);
            tools.MinHeightMarker.position = new Vector3(0, -0.1f, 0);
            // The four targets, already created as children by GiveChildren, are wrapped as target
            // infos, each named after its own object.
            tools.TargetInfos = new[] { tools.HeadTarget, tools.TorchTarget, tools.SpellTarget, tools.HitTarget }
                .Select(t => new TargetInfo { Transform = t, TargetName = t.name, ButtonText = t.name, InfoText = "" }).ToArray();
        }

        private static void GiveChildren(Component component)
        {
            // Walks every instance field, public or private, and gives each serialized GameObject
            // or Component field that is still null a new child object of the field's name.
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // The same rule Unity uses to serialize: a public field unless it has
                // [NonSerialized], a private field only with [SerializeField].
                bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute)) : field.IsDefined(typeof(SerializeField));
                if (!serialized || field.GetValue(component) != null) continue;
                Type type = field.FieldType;
                if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) continue;
                var child = new GameObject(field.Name);
                child.transform.SetParent(component.transform);
                // A GameObject field gets the child itself, and a Transform field gets the child's
                // own transform, which every GameObject already has. Any other component type is
                // added to the child.
                object value = type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : child.AddComponent(type);
                field.SetValue(component, value);
                // Recurses only into MonoBehaviours from outside the assembly that defines
                // Component, so script components such as the photo booth get their own camera,
                // light and other fields filled as well.
                if (value is MonoBehaviour behaviour && type.Assembly != typeof(Component).Assembly)
                    GiveChildren(behaviour);
            }
        }

        /// <summary>A four-sided pyramid, 1 wide and 4 high.</summary>
        internal static Mesh Pyramid()
        {
            var mesh = new Mesh { name = "Pyramid" };
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f),
                new Vector3(0, 4, 0),
            };
            // Four side faces, each running through the apex at index 4, plus the base split into
            // the triangles 0,1,2 and 0,2,3: six triangles on five vertices, which is why later
            // checks expect a vertex count of 5.
            mesh.triangles = new[] { 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0, 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Opens the editor from its menu and gives it a name, the model and every content flag (answered No).</summary>
        internal static CreatureEditorWindow OpenWithModel(string name)
        {
            // ExecuteMenuItem returns false when no such menu item exists, so a missing menu fails
            // here.
            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/Creature Modding"));
            var window = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            EditorApplication.Step();
            GUIDriver.Set("TextField", name);
            GUIDriver.Set("Mesh", Pyramid());
            // The six clicks on the button with an empty label answer the content-flag questions.
            for (int i = 0; i < 6; i++)
                GUIDriver.Click("");
            window.Repaint();
            // the points of interest are placed on the model
            CreatureModSceneTools tools = window.GetTools();
            foreach (Transform target in new[] { tools.HeadTarget, tools.TorchTarget, tools.SpellTarget, tools.HitTarget })
                target.position = new Vector3(0, 1.5f, 0.2f);
            EditorApplication.Step();
            window.Repaint();
            return window;
        }

        internal static Root<CreatureModV3> Read(string path, out FileHeader header)
        {
            using FileStream stream = File.OpenRead(path);
            // The fixed-size header comes first in the file; RootByte tells where the root value
            // sits in the data that follows it.
            stream.ReadUnmanaged(out header);
            return Root<CreatureModV3>.CreateFromDataFromStream(stream, header.RootByte);
        }

        [Fact]
        public void SavingBuildsTheCreatureFileFromTheModel()
        {
            CreatureEditorWindow window = OpenWithModel("Cave Troll");
            // With a two-word name and a model, SAVE is shown and is not marked disabled.
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [SAVE]") && !l.Contains("disabled"));

            GUIDriver.Click("SAVE");
            window.Repaint();

            // The creature file is written into the project folder, and a .png file is written
            // next to it.
            string path = Path.Combine(_editor.ProjectPath, ".tsMod");
            using Root<CreatureModV3> root = Read(path, out FileHeader header);
            // The header's ThirdPartyValue carries the format, here CreatureMod3.
            Assert.Equal((uint)BounceData.Format.CreatureMod3, header.ThirdPartyValue);
            ref CreatureModV3 creature = ref root.GetValue();
            Assert.Equal("Cave Troll", creature.Name.GetString());
            Assert.Equal(window.GetTools().Id, creature.Id);
            // The saved id matches the one the tools hold and is not the default, so an id has
            // been generated.
            Assert.NotEqual(default, creature.Id);
            Assert.Equal(2f, creature.Height, 3);
            Assert.Equal(CreatureModV3.ShaderKind.StandardWithPaint, creature.Shading);
            // The packed mesh unpacks to the pyramid's five vertices.
            Assert.Equal(5, creature.Mesh.TakeView().UnMeshToMesh(Unity.Collections.Allocator.Persistent).vertexCount);
            Assert.True(File.Exists(Path.Combine(_editor.ProjectPath, ".png")));
        }

        /// <summary>A creature file of the older format CreatureModV2 (stored as the given format): the model, a name and one content flag.</summary>
        private static MemoryStream OlderFile(string name, NGuid flag, BounceData.Format format)
        {
            // Builds a CreatureModV2 value in native memory. Name, flags, tags, mesh and textures
            // are packed into the builder, then written out raw with a header.
            ref CreatureModV2 creature = ref Builder<CreatureModV2>.Create(Allocator.Persistent, out var builder);
            Assert.True(NGuid.TryGenerateNewGuid(out NGuid id));
            creature.Id = new ContentGuid(id);
            creature.Height = 2;
            creature.EncodedDefaultScale = CreatureModV3.EncodeScale(1);
            // No-paint shading, which the upgrade test reads back as UsePaint being false.
            creature.Shading = CreatureModV3.ShaderKind.StandardNoPaint;
            builder.Pack(ref creature.Name, name);
            builder.Pack(ref creature.TsContentFlags, new[] { flag });
            builder.Pack(ref creature.TsTags, Array.Empty<NGuid>());
            builder.PackMesh(ref builder.Allocate(ref creature.Mesh), Pyramid(), UnMesh.Compression.None);
            builder.PackTexture(ref builder.Allocate(ref creature.AlbedoTexture), null, UnTex2d.Compression.None);
            builder.PackTexture(ref builder.Allocate(ref creature.NormalTexture), null, UnTex2d.Compression.None);
            builder.PackTexture(ref builder.Allocate(ref creature.MetallicAoRoughnessTexture), null, UnTex2d.Compression.None);
            builder.PackTexture(ref builder.Allocate(ref creature.ThumbnailTexture), null, UnTex2d.Compression.None);
            // CompleteRaw returns the packed bytes and the offset of the root, which goes into the
            // header so Read-style loading can find it.
            var data = builder.CompleteRaw(Allocator.Persistent, out uint rootByte);
            var stream = new MemoryStream();
            // The format argument is written into the header, so one V2 layout can be labelled
            // CreatureMod2 or CreatureMod1.
            stream.WriteUnmanaged(FileHeader.Create<CreatureModV2>(1, rootByte, (uint)format));
            stream.Write(data);
            data.Dispose();
            // The stream is rewound so the loader reads it from the header onward.
            stream.Position = 0;
            return stream;
        }

        private static CreatureEditorWindow OpenEmpty()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/Creature Modding"));
            var window = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            EditorApplication.Step();
            return window;
        }

        [Fact]
        public void AnOlderFormatIsUpgradedOnLoad()
        {
            CreatureEditorWindow window = OpenEmpty();
            var twoD = new NGuid("694bf16a-9b5f-4524-8449-40ddbe7f2fea");
            CreatureModSceneTools tools = window.GetTools();

            // The file is labelled CreatureMod2 and its name, single flag, empty tags, no-paint
            // shading and 5-vertex mesh must all reach the tools.
            CreatureEditorWindow.LoadCreatureFromStream(tools, OlderFile("Old Troll", twoD, BounceData.Format.CreatureMod2));

            Assert.Equal("Old Troll", tools.DisplayName);
            Assert.Equal(new[] { twoD }, tools.ContentFlags);
            Assert.Empty(tools.CustomTags);
            Assert.False(tools.UsePaint);
            Assert.Equal(5, tools.OriginalMesh.vertexCount);
        }

        [Fact]
        public void TheFirstVersionedFormatIsRefused()
        {
            CreatureEditorWindow window = OpenEmpty();
            CreatureModSceneTools tools = window.GetTools();

            // Labelled CreatureMod1, the same file is not loaded: the name stays empty and no mesh
            // is set.
            CreatureEditorWindow.LoadCreatureFromStream(tools, OlderFile("Old Troll", default, BounceData.Format.CreatureMod1));

            Assert.Equal("", tools.DisplayName);
            Assert.Null(tools.OriginalMesh);
        }

        [Fact]
        public void AOneLetterNameKeepsSaveOff()
        {
            // A one-character name fails the two-character minimum, so the warning shows and SAVE
            // stays disabled.
            OpenWithModel("T");

            Assert.Contains(GUIDriver.Shown, l => l.Contains("Name must be at least 2 characters!"));
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [SAVE] (disabled)"));
        }

        [Fact]
        public void SavingAgainKeepsTheFileAndItsId()
        {
            CreatureEditorWindow window = OpenWithModel("Cave Troll");
            GUIDriver.Click("SAVE");
            window.Repaint();
            // The id after the first save is kept for comparison. The second save must reuse it
            // and write to the same path.
            ContentGuid firstId = window.GetTools().Id;
            string path = Path.Combine(_editor.ProjectPath, ".tsMod");
            long firstLength = new FileInfo(path).Length;

            GUIDriver.Set("TextField", "Cave Troll Chief");
            window.Repaint();
            GUIDriver.Click("SAVE");
            window.Repaint();

            using (Root<CreatureModV3> root = Read(path, out _))
            {
                Assert.Equal("Cave Troll Chief", root.GetValue().Name.GetString());
                Assert.Equal(firstId, root.GetValue().Id);
            }

            // Saved over a longer file, the file keeps nothing of it.
            foreach (string name in new[] { "Cave Troll Chief of the Deep Caves Beyond the Northern Mountains", "Cave Troll" })
            {
                GUIDriver.Set("TextField", name);
                window.Repaint();
                GUIDriver.Click("SAVE");
                window.Repaint();
            }
            // The last save uses the first name again, so matching lengths show that the longer
            // save in between left no trailing bytes behind.
            Assert.Equal(firstLength, new FileInfo(path).Length);
        }
    }
}
