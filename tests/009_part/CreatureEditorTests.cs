using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bounce.Unmanaged;
using BSR;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The creature editor, opened from its menu in a temp project, builds a creature file from a small model.</summary>
    [Collection("Editor")]
    public class CreatureEditorTests : IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(true);

        public CreatureEditorTests()
        {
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
            if (prefab.GetComponent<CreatureModSceneTools>() != null) return;
            var tools = prefab.AddComponent<CreatureModSceneTools>();
            GiveChildren(tools);
            tools.MaxHeightMarker.position = new Vector3(0, 3, 0);
            tools.MinHeightMarker.position = new Vector3(0, -0.1f, 0);
            tools.TargetInfos = new[] { tools.HeadTarget, tools.TorchTarget, tools.SpellTarget, tools.HitTarget }
                .Select(t => new TargetInfo { Transform = t, TargetName = t.name, ButtonText = t.name, InfoText = "" }).ToArray();
        }

        private static void GiveChildren(Component component)
        {
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                bool serialized = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField));
                if (!serialized || field.GetValue(component) != null) continue;
                Type type = field.FieldType;
                if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) continue;
                var child = new GameObject(field.Name);
                child.transform.SetParent(component.transform);
                object value = type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : child.AddComponent(type);
                field.SetValue(component, value);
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
            mesh.triangles = new[] { 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0, 0, 1, 2, 0, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Opens the editor from its menu and gives it a name, the model and every content flag (answered No).</summary>
        internal static CreatureEditorWindow OpenWithModel(string name)
        {
            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/Creature Modding"));
            var window = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            EditorApplication.Step();
            GUIDriver.Set("TextField", name);
            GUIDriver.Set("Mesh", Pyramid());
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
            stream.ReadUnmanaged(out header);
            return Root<CreatureModV3>.CreateFromDataFromStream(stream, header.RootByte);
        }

        [Fact]
        public void SavingBuildsTheCreatureFileFromTheModel()
        {
            CreatureEditorWindow window = OpenWithModel("Cave Troll");
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [SAVE]") && !l.Contains("disabled"));

            GUIDriver.Click("SAVE");
            window.Repaint();

            string path = Path.Combine(_editor.ProjectPath, ".tsMod");
            using Root<CreatureModV3> root = Read(path, out FileHeader header);
            Assert.Equal((uint)BounceData.Format.CreatureMod3, header.ThirdPartyValue);
            ref CreatureModV3 creature = ref root.GetValue();
            Assert.Equal("Cave Troll", creature.Name.GetString());
            Assert.Equal(window.GetTools().Id, creature.Id);
            Assert.NotEqual(default, creature.Id);
            Assert.Equal(2f, creature.Height, 3);
            Assert.Equal(CreatureModV3.ShaderKind.StandardWithPaint, creature.Shading);
            Assert.Equal(5, creature.Mesh.TakeView().UnMeshToMesh(Unity.Collections.Allocator.Persistent).vertexCount);
            Assert.True(File.Exists(Path.Combine(_editor.ProjectPath, ".png")));
        }
    }
}
