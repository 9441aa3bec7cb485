using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CreatureEmoteHandler : MonoBehaviour
{
    public class MeshReference
    {
        public Transform OriginalTransform;
        public Mesh SharedMesh;
        public Material OriginalMaterial;
    }

    private readonly Dictionary<ActionTimeline, ActionTimeline> _instanceDictionary = new Dictionary<ActionTimeline, ActionTimeline>();

    private List<MeshReference> _meshReferences = new List<MeshReference>();

    [SerializeField] private Transform meshSearchParent;
    [SerializeField] private Transform creatureMeshContainer;

    [SerializeField] private FactoryInspectorSetup<CreatureEmoteMeshItem> creatureMeshFactory;

    private Creature _creature;

    private void Awake()
    {
        _creature = GetComponent<Creature>();
    }

    public void PlayActionTimeline(string timelineName)
    {
        GetActionTimeline(ActionTimelineDatabase.GetActionPrefab(timelineName)).Play();
    }

    /// <summary>
    /// One instance is kept per prefab, so repeated plays reuse it.
    /// </summary>
    private ActionTimeline GetActionTimeline(ActionTimeline timelinePrefab)
    {
        if (_instanceDictionary.ContainsKey(timelinePrefab))
        {
            return _instanceDictionary[timelinePrefab];
        }

        // The prefab is disabled before cloning so the copy's Awake/OnEnable run only after Setup,
        // when it is activated.
        timelinePrefab.gameObject.SetActive(false);

        ActionTimeline newAction = Instantiate(timelinePrefab, transform, false);
        newAction.Setup(_creature);
        newAction.gameObject.SetActive(true);

        _instanceDictionary.Add(timelinePrefab, newAction);
        return newAction;
    }

    private void FindMeshReferences()
    {
        // Records each mesh under the container with its shared material, or null when it has no
        // MeshRenderer.
        _meshReferences.Clear();

        MeshFilter[] meshFilters = creatureMeshContainer.GetComponentsInChildren<MeshFilter>();

        for (int i = 0; i < meshFilters.Length; i++)
        {
            MeshRenderer mr = meshFilters[i].GetComponent<MeshRenderer>();

            MeshReference meshReference = new MeshReference();

            if (mr != null)
            {
                meshReference.OriginalMaterial = mr.sharedMaterial;
            }

            meshReference.SharedMesh = meshFilters[i].sharedMesh;
            meshReference.OriginalTransform = meshFilters[i].transform;
            _meshReferences.Add(meshReference);
        }
    }

    public List<CreatureEmoteMeshItem> GetMeshInstances()
    {
        // Callers such as CtrTransitionMaterial.FindMeshes index the result directly, so this null
        // makes them throw.
        return null;
    }
}
