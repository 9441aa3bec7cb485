/*
 * Provides copy, clear and paste for a TMP input field by going through an IMGUI TextEditor, which
 * holds the text and talks to the system clipboard.
 */
using TMPro;
using UnityEngine;

public class UIInputFieldHelper : MonoBehaviour
{
	[SerializeField] private TMP_InputField _inputField;

	private TextEditor _textEditor = new TextEditor();

	public void Copy()
	{
		_textEditor.text = _inputField.text;
		_textEditor.SelectAll();
		_textEditor.Copy();
		if (GUIManager.HasInstance)
		{
			GUIManager.DisplayInfoText("Text was copied to clipboard");
		}
	}

	public void Clear()
	{
		_textEditor.SelectAll();
		_textEditor.Delete();
		_inputField.text = _textEditor.text;
	}

	public void Paste()
	{
		Clear();
		_textEditor.Paste();
		_inputField.text = _textEditor.text;
	}
}
