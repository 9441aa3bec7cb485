using UnityEngine;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;

/// <summary>
///  Responsible for dynamically loading all assets assigned for a given creature data that's passed into it.
/// </summary>
public class AppearanceSelecter : MonoBehaviour, IAssetContainer
{
    [SerializeField] private AssetLoader _baseLoader;
    [SerializeField] private AssetLoader _characterLoader;  
    
    void Start()
    {       
        
    }

    #region IAssetContainer Implementation

    public void LoadAssetInto(BlobView<CreatureData> data)
    {
        //Load base (colliders/lights/the like)
        _baseLoader.Init(null, _baseLoader.transform.parent, data.Value.BaseAsset.TakeView());

        //Load character
        _characterLoader.Init(null, _characterLoader.transform.parent, data.Value.ModelAsset.TakeView());
    }

    public void HandleLoadedAsset(AssetLoader loader, GameObject go)
    {

    }

    #endregion
}
