/*
 * Draws an IMGUI editor inside the output node's view for editing its list of script outputs. Each
 * entry gets a kind popup, a remove button, a name field and a section chosen by kind. Enable
 * hooks edge changes and creates the IMGUI container, whose callback OnGuiUpdate runs MenuWidget
 * on every redraw. MenuWidget dispatches each entry to the mesh, component or animation section.
 * Targets are stored as id strings taken from ScriptTargetId components under the graph context's
 * asset root. Name edits and list changes call ForceUpdatePorts.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using GraphProcessor;
using Spaghet.Runtime;
using UnityEditor;
using UnityEditor.Animations;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Spaghet
{
  [NodeCustomEditor(typeof(OutputNode))]
  public class OutputNodeView : RealtimeNodeView
  {
    UnityEngine.UIElements.IMGUIContainer _imguiContainer;
    /// <summary>
    /// Scratch list rebuilt on each AnimOutputGui call, so that index i matches the animators array
    /// and the popup names for that call.
    /// </summary>
    readonly List<ScriptTargetId> _animatorIds = new List<ScriptTargetId>(10);

    /// <summary>
    /// Cast with as, so the drawing code below depends on the target being an OutputNode, the type
    /// this view is registered for.
    /// </summary>
    OutputNode _node => nodeTarget as OutputNode;

    public override void Enable()
    {
      // OnAfterEdgeConnected
      this.FollowEdgeChanges(OnStructuralChange);

      // IMGUI calls this callback on each repaint and input event, so the whole widget is redrawn
      // from the node's data every time.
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

        MenuWidget();

        EditorGUILayout.Space();
      }
    }

    void MenuWidget()
    {
      // Removal waits until after the loop because removing from menu while foreach enumerates it
      // would break the enumeration; at most one entry is removed per pass.
      ScriptOutput toRemove = null;
      var menu = _node.ScriptOutputs;
      foreach (var entry in menu)
      {
        using (ImguiUtils.Horizontal())
        {
          // A changed kind takes effect immediately, because the switch below draws that kind's
          // section in the same pass.
          entry.Kind = ImguiUtils.EnumPopup(entry.Kind);
          if (GUILayout.Button("x", GUILayout.Width(25)))
          {
            toRemove = entry;
          }
        }
        using (ImguiUtils.Vertical())
        using (ImguiUtils.Indent())
        {
          GUILayout.Label($"Name", EditorStyles.boldLabel);
          var stringData = EditorGUILayout.TextField(entry.Name);
          // Ports are rebuilt only when the text really changes, not on every redraw.
          if (stringData != entry.Name)
          {
            entry.Name = stringData;
            ForceUpdatePorts();
          }

          switch (entry.Kind)
          {
            case ScriptOutput.OutputKind.Animation:
              {
                AnimOutputGui(entry);
                break;
              }

            case ScriptOutput.OutputKind.SetMesh:
              {
                MeshOutputGui(entry);
                break;
              }

            // Position and rotation both target a Transform, so they share one section.
            case ScriptOutput.OutputKind.SetPosition:
            case ScriptOutput.OutputKind.SetRotation:
              {
                ComponentOutputGui<Transform>(entry, "Transform");
                break;
              }

            case ScriptOutput.OutputKind.SetLightIntensity:
              {
                ComponentOutputGui<Light>(entry, "Light");
                break;
              }

            // Any kind without a case here throws and stops the draw.
            default:
              throw new ArgumentOutOfRangeException();
          }
        }

        EditorGUILayout.Separator();
      }
      if (!(toRemove is null))
      {
        menu.Remove(toRemove);
        ForceUpdatePorts();
      }

      if (GUILayout.Button("Add Script Output"))
      {
        // The new entry starts with ScriptOutput's default kind and name, and the ports are
        // rebuilt to include it.
        menu.Add(new ScriptOutput());
        ForceUpdatePorts();
      }
    }

    /// <summary>
    /// Returns the object's ScriptTargetId, adding the component when it is missing, so any picked
    /// object gets an id it can be stored by.
    /// </summary>
    static ScriptTargetId GetScriptTargetId(GameObject go)
    {
      var tag = go.GetComponent<ScriptTargetId>();
      if (tag == null)
      {
        tag = go.AddComponent<ScriptTargetId>();
      }

      return tag;
    }

    void MeshOutputGui(ScriptOutput data)
    {
      using (ImguiUtils.Vertical(EditorStyles.objectFieldThumb))
      {
        // The candidate ids are gathered again on every redraw, from the context's asset root
        // downward.
        var targetIds = _context.AssetRootTransform.GetComponentsInChildren<ScriptTargetId>();
        EditorGUILayout.Space();
        // Resolves the stored id by parsing it, finding the ScriptTargetId with that Id, and
        // taking its MeshRenderer. An unparsable id, no match, or a match without a MeshRenderer
        // each give null, so the field shows empty.
        var meshRenderer = Bounce.Unmanaged.NGuid.TryParse(data.TargetId, out var id) ? Array.Find(targetIds, x => x.Id == id)?.GetComponent<MeshRenderer>() : null;
        meshRenderer = (MeshRenderer)EditorGUILayout.ObjectField("Mesh Renderer", meshRenderer, typeof(MeshRenderer), true);
        // Written back on every redraw: a cleared field stores the all-f id string, otherwise the
        // picked renderer's id is stored.
        data.TargetId = meshRenderer == null ? "ffffffff-ffff-ffff-ffff-ffffffffffff" : GetScriptTargetId(meshRenderer.gameObject).IdStr;

        EditorGUILayout.Space();

        // -1 marks that no remove button was pressed in this pass.
        int rem = -1;
        var meshBundles = data.Meshes;
        // The count is read once; the list is safe to index in the loop because removal waits
        // until after it.
        var count = meshBundles.Count;
        for (int i = 0; i < count; i++)
        {
          using (ImguiUtils.Horizontal())
          {
            // Scene objects are not allowed here, so only Mesh assets can be picked; slots may
            // hold null, because Add Mesh inserts null.
            meshBundles[i] = (Mesh)EditorGUILayout.ObjectField($"Mesh {i}", meshBundles[i], typeof(Mesh), false);
            if (GUILayout.Button("x", GUILayout.Width(25))) rem = i;
          }
          EditorGUILayout.Separator();
        }

        if (rem != -1)
        {
          meshBundles.RemoveAt(rem);
          ForceUpdatePorts();
        }

        if (GUILayout.Button("Add Mesh"))
        {
          // An empty slot is added for the user to fill, and the ports are rebuilt.
          meshBundles.Add(null);
          ForceUpdatePorts();
        }

        EditorGUILayout.Space();
      }
    }

    void ComponentOutputGui<T>(ScriptOutput data, string label) where T : Component
    {
      using (ImguiUtils.Vertical(EditorStyles.objectFieldThumb))
      {
        var targetIds = _context.AssetRootTransform.GetComponentsInChildren<ScriptTargetId>();

        EditorGUILayout.Space();

        // Same lookup as the mesh section, but takes component T from the matched object.
        var targetId = Bounce.Unmanaged.NGuid.TryParse(data.TargetId, out var id) ? Array.Find(targetIds, x => x.Id == id)?.GetComponent<T>() : default;
        targetId = (T)EditorGUILayout.ObjectField(label, targetId, typeof(T), true);
        data.TargetId = targetId == null ? "ffffffff-ffff-ffff-ffff-ffffffffffff" : GetScriptTargetId(targetId.gameObject).IdStr;

        EditorGUILayout.Space();
      }
    }

    void AnimOutputGui(ScriptOutput data)
    {
      using (ImguiUtils.Vertical(EditorStyles.objectFieldThumb))
      {
        // Cleared first so that indices from earlier calls or other entries do not shift the match
        // with animators.
        _animatorIds.Clear();
        var animators = _context.AssetRootTransform.GetComponentsInChildren<Animator>();
        var animatorLen = animators.Length;
        var animatorNames = new string[animatorLen];
        // Example: animators [A, B] gives _animatorIds [idA, idB] and names ["A", "B"], so popup
        // index 1 selects B and idB.
        for (int i = 0; i < animatorLen; i++)
        {
          var gObject = animators[i].gameObject;
          var tag = gObject.GetComponent<ScriptTargetId>();
          if (tag == null)
          {
            tag = gObject.AddComponent<ScriptTargetId>();
          }
          _animatorIds.Add(tag);
          animatorNames[i] = gObject.name;
        }

        EditorGUILayout.Space();

        // Gives -1 when the stored id matches no animator under the root, and the popup then shows
        // no selection.
        var idx = _animatorIds.FindIndex((x) => x.IdStr == data.TargetId);
        var newIdx = idx;

        using (ImguiUtils.Horizontal())
        {
          GUILayout.Label("Animator");
          newIdx = EditorGUILayout.Popup(idx, animatorNames);

          // TargetId is written only on a change of selection, so an unmatched stored id stays
          // until the user picks one.
          if (idx != newIdx)
          {
            data.TargetId = newIdx == -1 ? "ffffffff-ffff-ffff-ffff-ffffffffffff" : _animatorIds[newIdx].IdStr;
          }
        }

        EditorGUILayout.Space();

        using (ImguiUtils.Horizontal())
        {
          // Without a selected animator there is no clip list, so a disabled placeholder popup is
          // drawn.
          if (newIdx == -1)
          {
            GUI.enabled = false;
            GUILayout.Label("Clip");
            EditorGUILayout.Popup("Clip", 0, new[] { "- requires animator -", }, GUILayout.Width(100f));
            // GUI.enabled is restored so that controls drawn after this one stay editable.
            GUI.enabled = true;
          }
          else
          {
            // newIdx can index animators because _animatorIds was filled in the same order.
            var anim = animators[newIdx];
            // Any runtime controller, override controllers included, supplies the clip list; a
            // missing controller yields no clips.
            var runtimeAnimatorController = anim.runtimeAnimatorController;
            var animationClips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : Array.Empty<AnimationClip>();
            var names = animationClips.MapArray(x => x.name);
            // A ClipName missing from the controller's clips gives -1, and the clip popup then
            // shows no selection.
            var clipIndex = names.IndexOf(data.ClipName);

            GUILayout.Label("Clip");
            var newClipIndex = EditorGUILayout.Popup(clipIndex, names);

            if (clipIndex != newClipIndex)
            {
              // Clearing the selection stores an empty ClipName.
              data.ClipName = newClipIndex == -1 ? "" : names[newClipIndex];
            }

          }
        }

        EditorGUILayout.Space();
      }
    }
  }
}
