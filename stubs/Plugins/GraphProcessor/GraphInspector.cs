// Stand-in for GraphProcessor.GraphInspector (GraphProcessor plug-in, editor side): the inspector of a graph asset, built as UIElements into root by CreateInspector.
using UnityEditor;
using UnityEngine.UIElements;

namespace GraphProcessor
{
    public class GraphInspector : Editor
    {
        protected VisualElement root;

        public override VisualElement CreateInspectorGUI()
        {
            root = new VisualElement();
            CreateInspector();
            return root;
        }

        protected virtual void CreateInspector()
        {
        }
    }
}
