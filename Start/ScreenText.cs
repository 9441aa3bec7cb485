// What the screen shows, as text: the stand-ins draw nothing, so the start prints the texts that are shown (active in
// the loaded scenes) when it ends.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class ScreenText
    {
        static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

        public static void Print()
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                Console.WriteLine($"-- scene {scene.name}{(scene.name == SceneManager.GetActiveScene().name ? " (active)" : "")}");
                foreach (GameObject root in scene.GetRootGameObjects())
                {
                    foreach (TMP_Text text in root.GetComponentsInChildren<TMP_Text>())
                        if (!string.IsNullOrEmpty(text.text)) Console.WriteLine($"   {Path(text.transform)}: {text.text}");
                    foreach (UnityEngine.UI.Text text in root.GetComponentsInChildren<UnityEngine.UI.Text>())
                        if (!string.IsNullOrEmpty(text.text)) Console.WriteLine($"   {Path(text.transform)}: {text.text}");
                }
            }
        }
    }
}
