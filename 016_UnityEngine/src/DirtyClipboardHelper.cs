/*
 * Copies text to the system clipboard and reads it back through one lazily created TextEditor;
 * pulling deletes the old text first, so only the pasted clipboard contents are returned.
 */
using UnityEngine;

public static class DirtyClipboardHelper
{
    static TextEditor _textEditor;

    public static void PushToClipboard(string str)
    {
        if (_textEditor == null)
            _textEditor = new TextEditor();

        _textEditor.text = str;
        _textEditor.SelectAll();
        _textEditor.Copy();
    }

    public static string PullFromClipboard()
    {
        if (_textEditor == null)
            _textEditor = new TextEditor();

        _textEditor.SelectAll();
        _textEditor.Delete();
        _textEditor.Paste();

        return _textEditor.text;
    }
}
