/*
 * Tells whether a GameObject lives inside an open prefab editing stage, in the editor only.
 */
using UnityEditor.SceneManagement;
using UnityEngine;

public static class BSceneTools
{
  #region Public methods

  public static bool ObjectIsInPreviewScene(GameObject obj)
  {
    return PrefabStageUtility.GetPrefabStage(obj) != null;
  }

  #endregion

}
