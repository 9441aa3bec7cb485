/*
 * Toolbar for the state machine window. It puts a button that runs the window's ProcessGraph ahead
 * of the base toolbar buttons, and keeps the window because ProcessGraph is defined there.
 */
using UnityEditor;
using GraphProcessor;
using UnityEngine;

namespace BrDataFormat
{
    public class StateMachineToolbarView : ToolbarView
    {
        private StateMachineGraphWindow _window;
        
        public StateMachineToolbarView(StateMachineGraphWindow window, BaseGraphView graphView) : base(graphView)
        {
            _window = window;
        }

        protected override void AddButtons()
        {
            AddButton("Hello !", () => _window.ProcessGraph());
            base.AddButtons();
        }
    }
}
