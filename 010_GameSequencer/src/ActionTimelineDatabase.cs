using System.Collections.Generic;
using Bounce.Unmanaged;
using UnityEngine;

[CreateAssetMenu]
public class ActionTimelineDatabase : ScriptableObject
{
    private static ActionTimelineDatabase _resource;

    public static ActionTimelineDatabase Resource
    {
        get
        {
            if (_resource == null)
            {
                _resource = Resources.Load<ActionTimelineDatabase>("ActionTimelineDatabase");
            }
            return _resource;
        }
    }

    [SerializeField] private List<ActionTimeline> _actions = new List<ActionTimeline>();
    [SerializeField] private ActionTimeline _defaultAction;

    private Dictionary<NGuid, ActionTimeline> _guidData;
    private Dictionary<string, ActionTimeline> _data;

    public static ActionTimeline GetActionPrefab(string name)
    {
        // The name table is built on first use; unknown names fall back to the default action with
        // a warning.
        if (Resource.Data.ContainsKey(name))
        {
            return Resource.Data[name];
        }

        Debug.LogWarning("Could not find ActionTimeline : " + name + ". Playing default Action");
        return Resource._defaultAction;
    }

    public static ActionTimeline GetActionPrefab(NGuid nguid)
    {
        // Touching Data first makes sure _guidData has been built before it is read.
        if (Resource.Data.Count > 0 && Resource._guidData.ContainsKey(nguid))
        {
            return Resource._guidData[nguid];
        }

        return null;
    }

    public static bool ContainsName(ActionTimeline timeline)
    {
        return Resource.Data.ContainsKey(timeline.name);
    }

    public static void AddToDatabase(ActionTimeline timeline)
    {
        // Only adds during edit mode, and only when the name is new.
        if (!Application.isPlaying && !Resource.Data.ContainsKey(timeline.name))
        {
            Resource._actions.Add(timeline);
            Resource.Data.Add(timeline.name, timeline);
        }
    }

    private Dictionary<string, ActionTimeline> Data
    {
        get
        {
            if (_data == null)
            {
                _data = new Dictionary<string, ActionTimeline>();
                _guidData = new Dictionary<NGuid, ActionTimeline>();
                for (int i = 0; i < _actions.Count; i++)
                {
                    // Duplicates by name are skipped. A guid shared by two differently named
                    // entries would make Add throw.
                    if (!_data.ContainsKey(_actions[i].name))
                    {
                        _data.Add(_actions[i].name, _actions[i]);
                        _guidData.Add(_actions[i].ActionTimelineId, _actions[i]);
                    }
                    else
                    {
                        Debug.LogWarning("ActionTimelineDatabase contains multiple timelineObjects with same name");
                    }
                }
            }
            return _data;
        }
    }
}
