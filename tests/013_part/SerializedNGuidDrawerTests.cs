/*
 * Checks the property drawer for SerializedNGuid. The inspector shows the id as a label with the
 * id's own text. An id written word by word through its serialized "_dataRaw" fields is read back
 * whole by both the drawer and the component.
 */
using Bounce.Unmanaged;
using Tests.EditorParts;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.ScriptIds
{
    public class GuidHolder : ScriptableObject
    {
        public SerializedNGuid Id;
    }

    [Collection("Editor")]
    public class SerializedNGuidDrawerTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly GuidHolder _holder = ScriptableObject.CreateInstance<GuidHolder>();

        public void Dispose()
        {
            Object.DestroyImmediate(_holder);
            _editor.Dispose();
        }

        [Fact]
        public void TheInspectorShowsTheIdAsText()
        {
            // The words include an all-ones value and one with only the top bit set, so any signed
            // handling of a word would show up.
            var id = new NGuid(new uint4(1u, 0xFFFFFFFFu, 3u, 0x80000000u));
            _holder.Id = id;

            var shown = GUIDriver.Pass(Editor.CreateEditor(_holder).OnInspectorGUI);

            Assert.Contains("Label Id: " + id, shown);
        }

        [Fact]
        public void AnIdSetThroughItsSerializedWordsIsReadBackWhole()
        {
            var serialized = new SerializedObject(_holder);
            var property = serialized.FindProperty("Id");
            // Each word is set through longValue so unsigned values above int.MaxValue, such as
            // 0xFFFFFFF0, fit without wrapping.
            property.FindPropertyRelative("_dataRaw.x").longValue = 0xFFFFFFF0u;
            property.FindPropertyRelative("_dataRaw.y").longValue = 2;
            property.FindPropertyRelative("_dataRaw.z").longValue = 0x80000001u;
            property.FindPropertyRelative("_dataRaw.w").longValue = 4;
            // ApplyModifiedProperties returns true only when there were changes to write to the
            // object.
            Assert.True(serialized.ApplyModifiedProperties());

            var expected = new NGuid(new uint4(0xFFFFFFF0u, 2u, 0x80000001u, 4u));
            // GetValue rebuilds the id from the property's four words, without reading the
            // component.
            Assert.Equal(expected, SerializedNGuidDrawer.GetValue(property));
            Assert.True(_holder.Id.Equals(expected));
            Assert.Contains("Label Id: " + expected, GUIDriver.Pass(Editor.CreateEditor(_holder).OnInspectorGUI));
        }
    }
}
