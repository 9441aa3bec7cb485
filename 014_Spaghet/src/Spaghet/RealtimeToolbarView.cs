/*
 * Adds a toolbar to the realtime graph view with one Save button that calls the owning window's
 * Save.
 */
using GraphProcessor;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;

namespace Spaghet
{
    public class RealtimeToolbarView : ToolbarView
    {
        private RealtimeGraphWindow _window;

        public RealtimeToolbarView(RealtimeGraphWindow window, BaseGraphView graphView)
            : base(graphView)
        {
            _window = window;
        }

        protected override void AddButtons()
        {
            // The window is kept from the constructor because the base toolbar only receives the
            // graph view.
            AddButton("Save", () => _window.Save(), true);
        }
    }
}
