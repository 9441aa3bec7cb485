/*
 * Drives the physics inspectors and property drawers through GUIDriver, which queues a typed value
 * (Set) or a press (Click) against a control label and then runs one IMGUI pass (Pass). Pass
 * returns the drawn controls as text lines such as "Toggle Is Kinematic: off (disabled)". Each
 * test checks the lines shown and the values written back to the component, the serialized data or
 * the layer settings. xUnit builds a new instance for every test, so each test gets a fresh
 * EditorScope and object, and Dispose destroys them. The "Editor" collection keeps these tests
 * from running in parallel with the other editor tests that share the editor state.
 */
using Tests.EditorParts;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.PhysicsEditor
{
    /// <summary>
    /// Classes in the same xUnit collection run one after another, never in parallel, which the
    /// shared GUIDriver input and editor state need.
    /// </summary>
    [Collection("Editor")]
    public class ColliderInspectorTests : System.IDisposable
    {
        /// <summary>
        /// Field initializers run in textual order, so the editor scope exists before the
        /// GameObject is made; Dispose tears them down in reverse.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope();
        private readonly GameObject _go = new GameObject("Crate");

        public void Dispose()
        {
            // DestroyImmediate is used because the tests run outside play mode, where a deferred
            // Destroy is not allowed.
            Object.DestroyImmediate(_go);
            _editor.Dispose();
        }

        [Fact]
        public void TheBoxInspectorChangesTheSizeOfTheCollider()
        {
            var box = _go.AddComponent<BounceBoxCollider>();
            var editor = Editor.CreateEditor(box);
            // CreateEditor picks the custom editor registered for the component type, so this
            // proves the registration as well as the type.
            Assert.IsType<BounceBoxColliderEditor>(editor);

            GUIDriver.Set("Size", new Vector3(2f, 3f, 4f));
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);

            // The expected line is built with Vector3's own ToString, so it matches the number
            // format the driver prints.
            Assert.Contains("Vector3Field Size: " + new Vector3(2f, 3f, 4f), shown);
            // Reading the private "_size" field through a fresh SerializedObject proves the edit
            // reached the serialized data, not just a property.
            var size = new SerializedObject(box).FindProperty("_size");
            Assert.Equal(2f, size.FindPropertyRelative("x").floatValue);
            Assert.Equal(3f, size.FindPropertyRelative("y").floatValue);
            Assert.Equal(4f, size.FindPropertyRelative("z").floatValue);
            // The dirty flag is what makes the editor save the change, so an edit that skipped it
            // would be lost.
            Assert.True(EditorUtility.IsDirty(box));
        }

        [Fact]
        public void TheSerializedSizeIsWhatTheInspectorShows()
        {
            var box = _go.AddComponent<BounceBoxCollider>();
            var size = new SerializedObject(box).FindProperty("_size");
            size.FindPropertyRelative("y").floatValue = 7f;

            var shown = GUIDriver.Pass(Editor.CreateEditor(box).OnInspectorGUI);

            // The expected (1, 7, 1) shows the default size is one on every axis and only y was
            // changed.
            Assert.Equal(new float3(1f, 7f, 1f), box.Size);
            Assert.Contains("Vector3Field Size: " + new Vector3(1f, 7f, 1f), shown);
        }

        [Fact]
        public void ANegativeSphereRadiusBecomesZero()
        {
            var sphere = _go.AddComponent<BounceSphereCollider>();
            // A negative radius is typed in; after the pass the component holds zero, so the
            // inspector clamps at the lower bound.
            GUIDriver.Set("Radius", -2f);

            GUIDriver.Pass(Editor.CreateEditor(sphere).OnInspectorGUI);

            Assert.Equal(0f, sphere.Radius);
        }

        [Fact]
        public void TheCylinderBevelIsCappedAtHalfTheSmallerOfHeightAndRadius()
        {
            var cylinder = _go.AddComponent<BounceCylinderCollider>();
            var editor = Editor.CreateEditor(cylinder);
            GUIDriver.Set("Bevel Radius", 5f);
            GUIDriver.Pass(editor.OnInspectorGUI);
            // With the default height and radius the cap works out to 0.25, so the typed 5 is cut
            // to that.
            Assert.Equal(0.25f, cylinder.BevelRadius);

            // A lower height typed in caps the bevel at once.
            GUIDriver.Set("Height", 0.2f);
            GUIDriver.Pass(editor.OnInspectorGUI);
            // Height 0.2 caps the bevel at 0.2 / 2 = 0.1; the comparison uses 5 decimal places
            // because the float result is not exact.
            Assert.Equal(0.1f, cylinder.BevelRadius, 5);

            // The side count slider is found by its control type, and the typed 100 is clamped to
            // the slider's top of 32.
            GUIDriver.Set("IntSlider", 100);
            GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.Equal(32, cylinder.SideCount);
        }

        [Fact]
        public void TheOriginalInspectorIsBehindAFoldout()
        {
            var box = _go.AddComponent<BounceBoxCollider>();
            var editor = Editor.CreateEditor(box);
            // With the foldout closed, the default inspector's Shared Material field is not drawn
            // at all.
            Assert.DoesNotContain(GUIDriver.Pass(editor.OnInspectorGUI), line => line.Contains("Shared Material"));

            GUIDriver.Click("Show original");
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            // A second click and pass close the foldout again, leaving the editor's fold state as
            // the test found it.
            GUIDriver.Click("Show original");
            GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.Contains(shown, line => line.Trim() == "ObjectField Shared Material: None");
        }
    }

    [Collection("Editor")]
    public class BodyInspectorTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly GameObject _go = new GameObject("Body");

        public void Dispose()
        {
            Object.DestroyImmediate(_go);
            _editor.Dispose();
        }

        [Fact]
        public void AKinematicBodyShowsInfiniteMassAndAMovableOneTakesItsMass()
        {
            // A new body starts kinematic, which the inspector shows as a disabled infinite mass
            // backed by an inverse mass of zero.
            var body = _go.AddComponent<BouncePhysicsBody>();
            var editor = Editor.CreateEditor(body);

            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.Contains("FloatField Mass: " + float.PositiveInfinity + " (disabled)", shown);
            Assert.Equal(0f, body.InverseMass);

            // Clicking the toggle turns kinematic off, which enables the mass field for the next
            // Set.
            GUIDriver.Click("Is Kinematic");
            GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.False(body.IsKinematic);

            GUIDriver.Set("Mass", 4f);
            GUIDriver.Pass(editor.OnInspectorGUI);
            // Mass 4 is stored as its inverse, 1 / 4 = 0.25.
            Assert.Equal(0.25f, body.InverseMass);

            GUIDriver.Set("Mass", 0f);
            GUIDriver.Pass(editor.OnInspectorGUI);
            // A mass of 0 gives an inverse mass of 0, the same value the kinematic case uses,
            // rather than a division by zero.
            Assert.Equal(0f, body.InverseMass);
            Assert.True(EditorUtility.IsDirty(body));
        }

        [Fact]
        public void AStaticBodyCannotBeMadeKinematic()
        {
            var body = _go.AddComponent<BouncePhysicsBody>();
            body.IsKinematic = false;
            // Marking the body static disables the kinematic toggle, so the queued click below has
            // no effect.
            body.IsStatic = true;
            var editor = Editor.CreateEditor(body);

            GUIDriver.Click("Is Kinematic");
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.Contains("Toggle Is Kinematic: off (disabled)", shown);
            Assert.False(body.IsKinematic);
        }
    }

    /// <summary>
    /// A ScriptableObject that gives a layer and a query filter a serialized home, so their
    /// property drawers run inside a normal inspector.
    /// </summary>
    public class LayerHolder : ScriptableObject
    {
        public BouncePhysicsLayer Layer;
        public SerializableCollisionQueryFilter Filter;
    }

    [Collection("Editor")]
    public class LayerDrawerTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly LayerHolder _holder = ScriptableObject.CreateInstance<LayerHolder>();

        public LayerDrawerTests()
        {
            // Names layer 3 in the shared layer settings before each test; the drawers read names
            // from there, and the tests below look for "Scenery".
            BouncePhysicsLayers.LayerSettings.LayerNames[3] = "Scenery";
        }

        public void Dispose()
        {
            Object.DestroyImmediate(_holder);
            _editor.Dispose();
        }

        [Fact]
        public void TheLayerDrawerPicksALayerByName()
        {
            var editor = Editor.CreateEditor(_holder);

            GUIDriver.Set("Layer", "Scenery");
            GUIDriver.Pass(editor.OnInspectorGUI);

            // Picking "Scenery" stores its index, 3, not the name.
            Assert.Equal(3, _holder.Layer.layerIndex);
            Assert.Contains("Popup Layer: Scenery", GUIDriver.Pass(editor.OnInspectorGUI));
        }

        [Fact]
        public void TheQueryFilterDrawerTogglesALayerFromItsMenuOnTheNextPass()
        {
            var editor = Editor.CreateEditor(_holder);

            // The filter's button is titled "None" while its mask is empty; clicking it opens the
            // layer menu, and the next click picks "Scenery" from it.
            GUIDriver.Click("None");
            GUIDriver.Click("Scenery");
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            // Layers without a name are listed as "<Layer n>", and an unchecked entry is drawn as
            // "[ ]".
            Assert.Contains(shown, line => line.Trim() == "[ ] <Layer 0>");
            // The menu's choice is kept by the drawer and written on the following pass.
            Assert.Equal(0u, _holder.Filter.CollidesWith);

            GUIDriver.Pass(editor.OnInspectorGUI);
            // The bit for layer 3 is 1 << 3 = 8, the only bit set.
            Assert.Equal(1u << 3, _holder.Filter.CollidesWith);
            // With exactly one named layer set, the button shows that layer's name.
            Assert.Contains(GUIDriver.Pass(editor.OnInspectorGUI), line => line.Trim() == "Button [Scenery]");
        }

        [Fact]
        public void AButtonTitleNamesNoLayerOneLayerOrAMix()
        {
            var names = new string[32];
            names[2] = "Tile";

            // An empty mask gives "None"; one bit gives that layer's name, so 0b100 is bit 2,
            // "Tile".
            Assert.Equal("None", BouncePhysicsLayersEditor.GenButtonTitle(0, names));
            Assert.Equal("Tile", BouncePhysicsLayersEditor.GenButtonTitle(0b100, names));
            // One bit whose name is null falls back to "<Layer 3>"; more than one bit, as in 0b101
            // (layers 0 and 2), gives "Mixed".
            Assert.Equal("<Layer 3>", BouncePhysicsLayersEditor.GenButtonTitle(0b1000, names));
            Assert.Equal("Mixed", BouncePhysicsLayersEditor.GenButtonTitle(0b101, names));
        }

        [Fact]
        public void TheLayersInspectorRenamesALayerAndTogglesAnInteraction()
        {
            var layers = ScriptableObject.CreateInstance<BouncePhysicsLayers>();
            var editor = Editor.CreateEditor(layers);

            // The name typed with spaces around it is stored trimmed, as the "Ground" assertion
            // shows.
            GUIDriver.Set("TextField", "  Ground ");
            // "None" is the title of layer 0's empty interaction button; picking "<Layer 2>" sets
            // bit 2, giving 1 << 2 = 4.
            GUIDriver.Click("None");
            GUIDriver.Click("<Layer 2>");
            System.Console.WriteLine("DBG2\n" + string.Join("\n", GUIDriver.Pass(editor.OnInspectorGUI)));

            Assert.Equal("Ground", layers.LayerNames[0]);
            Assert.Equal(1 << 2, layers.LayerInteractions[0]);
            Object.DestroyImmediate(layers);
        }

        [Fact]
        public void TheLayersInspectorPadsShortLayerListsToThirty()
        {
            var layers = ScriptableObject.CreateInstance<BouncePhysicsLayers>();
            // One-entry arrays are grown to 30 on the next pass, with the existing entries kept at
            // the front.
            layers.LayerNames = new[] { "Ground" };
            layers.LayerInteractions = new[] { 1 };
            GUIDriver.Pass(Editor.CreateEditor(layers).OnInspectorGUI);

            Assert.Equal(30, layers.LayerNames.Length);
            Assert.Equal("Ground", layers.LayerNames[0]);
            Assert.Equal(30, layers.LayerInteractions.Length);
            Object.DestroyImmediate(layers);
        }
    }
}
