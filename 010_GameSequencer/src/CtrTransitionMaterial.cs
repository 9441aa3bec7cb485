using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;
using Object = UnityEngine.Object;

public class CtrTransitionMaterial : ControlSetTime
{
    private static readonly int BumpMap = Shader.PropertyToID("_BumpMap");

    private List<CreatureEmoteMeshItem> emoteMeshList = new List<CreatureEmoteMeshItem>();

    [SerializeField] private Material material;

    private ActionTimeline _actionTimeline;

    public override void OnSetup(ActionTimeline actionTimeline)
    {
        _actionTimeline = actionTimeline;
        FindMeshes();
    }

    public void FindMeshes()
    {
        ClearEmoteMeshes();

        emoteMeshList = _actionTimeline.EmoteHandler.GetMeshInstances();

        for (int i = 0; i < emoteMeshList.Count; i++)
        {
            var item = emoteMeshList[i];
        }
    }

    private void ClearEmoteMeshes()
    {
        // Returns early when the list is empty; FindMeshes then fills it from GetMeshInstances.
        if (emoteMeshList.Count == 0)
        {
            return;
        }

        for (int i = 0; i < emoteMeshList.Count; i++)
        {
            // Sends each mesh item back to its pool before the list is replaced.
            emoteMeshList[i].ForceReturnToFactory();
        }

        emoteMeshList.Clear();
    }
}
