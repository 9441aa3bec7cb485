/*
 * Adds an Assets menu entry that marks the selected asset dirty.
 */
using UnityEditor;
using UnityEngine;

public static class EditorTools {
 

  [MenuItem("Assets/Make Asset Dirty")]
  static void MakeAssetDirty() {
    EditorUtility.SetDirty(Selection.activeObject);
  }
}
