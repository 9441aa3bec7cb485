/*
 * Node view for StateNode that draws an IMGUI panel for editing the state name and the menu
 * entries, and writes each edit straight onto the node. It keeps its edge connect and disconnect
 * callbacks subscribed only while the view is attached to a panel. Each of those events calls
 * ForceUpdatePorts so the node's ports are refreshed, and so does adding, removing or renaming a
 * menu entry.
 */
using System;
using static ImguiUtils;
using UnityEditor;
using GraphProcessor;
using UnityEngine;
using UnityEngine.UIElements;

namespace BrDataFormat
{
    [NodeCustomEditor(typeof(StateNode))]
    public class StateNodeView : StateMachineNodeView
    {
        StateNode _node => (StateNode) nodeTarget;
        private IMGUIContainer _imguiContainer;

        public override void Enable()
        {
            // Subscribed here as well as on attach; the attach handler removes before it adds, so
            // the view ends up with one subscription per event rather than two.
            nodeTarget.onAfterEdgeConnected += OnStructuralChange;
            nodeTarget.onAfterEdgeDisconnected += OnStructuralChange;
            RegisterCallback<AttachToPanelEvent>(OnAttachedToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachedFromPanel);

            // IMGUIContainer runs OnGuiUpdate for each IMGUI event it handles, so the whole form
            // is redrawn and read back on every pass.
            _imguiContainer = new IMGUIContainer(OnGuiUpdate);
            controlsContainer.Add(_imguiContainer);
        }

        #region Callbacks

        private void OnStructuralChange(SerializableEdge e)
        {
            ForceUpdatePorts();
        }

        private void OnAttachedToPanel(AttachToPanelEvent e)
        {
            // Removing first makes this repeatable: removing a handler that is absent does
            // nothing, and adding it again leaves exactly one copy, even after an earlier detach.
            nodeTarget.onAfterEdgeConnected -= OnStructuralChange;
            nodeTarget.onAfterEdgeDisconnected -= OnStructuralChange;
            nodeTarget.onAfterEdgeConnected += OnStructuralChange;
            nodeTarget.onAfterEdgeDisconnected += OnStructuralChange;
        }

        private void OnDetachedFromPanel(DetachFromPanelEvent e)
        {
            // A detached view stops reacting to edge changes on the node until it is attached
            // again.
            nodeTarget.onAfterEdgeConnected -= OnStructuralChange;
            nodeTarget.onAfterEdgeDisconnected -= OnStructuralChange;
        }

        #endregion

        #region Imgui handling

        void OnGuiUpdate()
        {
            using (Vertical(EditorStyles.objectFieldThumb, GUILayout.Width(300)))
            {
                EditorGUILayout.Space();
            
                using (Horizontal())
                {
                    GUILayout.Label("State Name", EditorStyles.boldLabel);
                    var newTitle = EditorGUILayout.TextField(_node.StateName);
                    // Only a changed value reaches SetStateName, so the node is left alone on
                    // passes where the text is the same.
                    if (newTitle != _node.StateName)
                    {
                        _node.SetStateName(newTitle);
                        // The header title is read back from _node.name after SetStateName rather
                        // than taken from the typed text.
                        title = _node.name;
                    }
                }
                
                EditorGUILayout.Space();
                MenuWidget(_node.Menu);
                EditorGUILayout.Space();
            }
        }

        #endregion

        void MenuWidget(Menu menu)
        {
            // The removal is recorded here and applied after the loop, so menu.Entries is not
            // changed while it is being enumerated; at most one entry is removed per pass.
            MenuEntry menuEntryToRemove = null;
            
            foreach (var entry in menu.Entries)
            {
                using (Horizontal())
                {
                    // Kind and the other entry fields are written back from the widget values on
                    // every pass, whether or not they were edited.
                    entry.Kind = EnumPopup(entry.Kind);
                    if (GUILayout.Button("x", GUILayout.Width(25)))
                        menuEntryToRemove = entry;
                }
                
                using (Vertical())
                {
                    using (Indent())
                    {
                        switch (entry.Kind)
                        {
                            case MenuEntry.EntryKind.Button:
                                GUILayout.Label("Name", EditorStyles.boldLabel);
                                var newName = EditorGUILayout.TextField(entry.Name);
                                // Only a rename triggers a port refresh; the approval fields below
                                // leave the ports unchanged.
                                if (newName != entry.Name)
                                {
                                    entry.Name = newName;
                                    ForceUpdatePorts();
                                }

                                entry.RequiresGmApproval = GUILayout.Toggle(entry.RequiresGmApproval,
                                    "Requires Gm Approval");

                                // The request fields are shown only while approval is required,
                                // but their values stay on the entry when the toggle is turned
                                // off.
                                if (entry.RequiresGmApproval)
                                {
                                    GUILayout.Label("Request Title", EditorStyles.boldLabel);
                                    entry.RequestTitle = EditorGUILayout.TextField(entry.RequestTitle);
                                    EditorGUILayout.Separator();
                                    GUILayout.Label("Request Message", EditorStyles.boldLabel);
                                    entry.RequestMessage = EditorGUILayout.TextArea(entry.RequestMessage);
                                    EditorGUILayout.Separator();
                                    GUILayout.Label("Approve Button Text", EditorStyles.boldLabel);
                                    entry.ApproveButtonText = EditorGUILayout.TextField(entry.ApproveButtonText);
                                    EditorGUILayout.Separator();
                                    GUILayout.Label("Reject Button Text", EditorStyles.boldLabel);
                                    entry.RejectButtonText = EditorGUILayout.TextField(entry.RejectButtonText);
                                }
                                break;
                            
                            default:
                                // Button is the only kind with a layout, so any other Kind value
                                // throws while the panel is being drawn.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                
                EditorGUILayout.Separator();
            }

            if (menuEntryToRemove != null)
            {
                menu.Entries.Remove(menuEntryToRemove);
                ForceUpdatePorts();
            }

            if (GUILayout.Button("Add Menu Entry"))
            {
                // A new entry starts with MenuEntry's default field values.
                menu.Entries.Add(new MenuEntry {});
                ForceUpdatePorts();
            }
        }
    }
}
