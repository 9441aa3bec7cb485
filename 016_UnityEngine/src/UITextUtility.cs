/*
 * Copies text to the system clipboard by selecting all of it in a throwaway Unity TextEditor and
 * calling Copy.
 */
using UnityEngine;

public static class UITextUtility {
    public static void CopyToClipboard(string text) {
        TextEditor textEditor = new TextEditor {
            text = text
        };
        textEditor.SelectAll();
        textEditor.Copy();
    }
}
