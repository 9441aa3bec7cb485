/*
 * On enable, binds this object's control to the graphics setting named by settingsKey, if that
 * setting exists.
 */
using UnityEngine;

public class UI_GetSettings : MonoBehaviour
{
    [SerializeField]private string settingsKey = "";

    public void OnEnable()
    {

        var setting = GameSettings.GraphicsCollection.GetSettingPair(settingsKey);
        if (setting != null)
        {
            setting.uiController = GetComponent<FactoryItemBehaviour>();
        }
    }
}
