// Stand-in for UnityEngine.TextEditor (IMGUI): a text with a selection that copies to and pastes from the in-process clipboard.
namespace UnityEngine
{
    public class TextEditor
    {
        private string _text = "";
        private int _selectStart;
        private int _selectEnd;

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                _selectStart = _selectEnd = _text.Length;
            }
        }

        public void SelectAll()
        {
            _selectStart = 0;
            _selectEnd = _text.Length;
        }

        public void Copy()
        {
            if (_selectEnd > _selectStart)
                GUIUtility.systemCopyBuffer = _text.Substring(_selectStart, _selectEnd - _selectStart);
        }

        /// <summary>
        /// Removes the selected text; returns false when nothing is selected.
        /// </summary>
        public bool Delete()
        {
            if (_selectEnd <= _selectStart)
                return false;

            _text = _text.Remove(_selectStart, _selectEnd - _selectStart);
            _selectEnd = _selectStart;
            return true;
        }

        /// <summary>
        /// Replaces the selection with the clipboard text; returns false when the clipboard is empty.
        /// </summary>
        public bool Paste()
        {
            string clip = GUIUtility.systemCopyBuffer;
            if (string.IsNullOrEmpty(clip))
                return false;

            Delete();
            _text = _text.Insert(_selectStart, clip);
            _selectStart = _selectEnd = _selectStart + clip.Length;
            return true;
        }
    }
}
