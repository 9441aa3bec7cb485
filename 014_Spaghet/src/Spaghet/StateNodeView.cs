/*
 * Draws an IMGUI editor in the state node's view for its state name and its menu entries. Enable
 * follows edge changes and creates the IMGUI container. Each redraw shows the name field, then
 * MenuWidget lists the node's Menu entries, each with a kind popup, a remove button and the fields
 * for its kind. Renaming goes through SetStateName and then copies the node's name into the view
 * title. Entry name edits and list changes call ForceUpdatePorts.
 */
using System;
using GraphProcessor;
using Spaghet.Runtime;
using BrDataFormat;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Spaghet
{
  [NodeCustomEditor(typeof(StateNode))]
  public class StateNodeView : StateMachineNodeView
  {
    IMGUIContainer _imguiContainer;

    StateNode _node => nodeTarget as StateNode;

    public override void Enable()
    {
      // OnAfterEdgeConnected
      this.FollowEdgeChanges(OnStructuralChange);

      _imguiContainer = new UnityEngine.UIElements.IMGUIContainer(OnGuiUpdate);
      controlsContainer.Add(_imguiContainer);
    }

    void OnStructuralChange(SerializableEdge e)
    {
      ForceUpdatePorts();
    }

    void OnGuiUpdate()
    {
      using (var scope = ImguiUtils.Vertical(EditorStyles.objectFieldThumb, GUILayout.Width(300f)))
      {
        EditorGUILayout.Space();

        using (ImguiUtils.Horizontal())
        {
          GUILayout.Label($"State Name", EditorStyles.boldLabel);
          var data = _node.StateName;
          var stringData = EditorGUILayout.TextField(data);
          // The state name and title are updated only when the text actually changes, not on every
          // redraw.
          if (stringData != data)
          {
            _node.SetStateName(stringData);
            // The title is taken from the node's name after SetStateName has run, not from the
            // typed text.
            title = _node.name;
          }
        }

        EditorGUILayout.Space();

        MenuWidget(_node.Menu);

        EditorGUILayout.Space();
      }
    }

    void MenuWidget(BrDataFormat.Menu menu)
    {
      // Removal waits until after the loop, because changing menu.Entries while foreach enumerates
      // it would break the enumeration.
      MenuEntry toRemove = null;
      foreach (var entry in menu.Entries)
      {
        using (ImguiUtils.Horizontal())
        {
          entry.Kind = ImguiUtils.EnumPopup(entry.Kind);
          if (GUILayout.Button("x", GUILayout.Width(25)))
          {
            toRemove = entry;
          }
        }
        using (ImguiUtils.Vertical())
        using (ImguiUtils.Indent())
        {
          // Only the Button kind has fields; any other kind throws and stops the draw.
          switch (entry.Kind)
          {
            case MenuEntry.EntryKind.Button:
              {
                GUILayout.Label($"Name", EditorStyles.boldLabel);
                var data = entry as MenuEntry;
                var stringData = EditorGUILayout.TextField(data.Name);
                if (stringData != data.Name)
                {
                  data.Name = stringData;
                  // Only name edits rebuild ports; the approval fields below do not.
                  ForceUpdatePorts();
                }
                entry.RequiresGmApproval = GUILayout.Toggle(entry.RequiresGmApproval, "Requires Gm Approval");
                // The request fields are shown only while approval is required; their values stay
                // on the entry when the toggle is turned off.
                if (entry.RequiresGmApproval)
                {
                  GUILayout.Label($"Request Title", EditorStyles.boldLabel);
                  entry.RequestTitle = EditorGUILayout.TextField(entry.RequestTitle);
                  EditorGUILayout.Separator();
                  GUILayout.Label($"Request Message", EditorStyles.boldLabel);
                  entry.RequestMessage = EditorGUILayout.TextArea(entry.RequestMessage);
                  EditorGUILayout.Separator();
                  GUILayout.Label($"Approve Button Text", EditorStyles.boldLabel);
                  entry.ApproveButtonText = EditorGUILayout.TextField(entry.ApproveButtonText);
                  EditorGUILayout.Separator();
                  GUILayout.Label($"Reject Button Text", EditorStyles.boldLabel);
                  entry.RejectButtonText = EditorGUILayout.TextField(entry.RejectButtonText);
                }
                break;
              }

            default:
              throw new ArgumentOutOfRangeException();
          }
        }

        EditorGUILayout.Separator();
      }
      if (!(toRemove is null))
      {
        menu.Entries.Remove(toRemove);
        ForceUpdatePorts();
      }

      if (GUILayout.Button("Add Menu Entry"))
      {
        // The new entry starts with MenuEntry's defaults, and the ports are rebuilt to include it.
        menu.Entries.Add(new MenuEntry());
        ForceUpdatePorts();
      }
    }
  }
}
