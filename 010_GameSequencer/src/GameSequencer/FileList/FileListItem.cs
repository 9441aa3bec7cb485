/*
 * A pooled row in the file list that shows a file's name and reports its full path when clicked.
 * FileList calls Setup after hiring the row. Returning the row to the factory clears the path and
 * the callback, so a reused row cannot report a stale file.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameSequencer.FileList
{
    public class FileListItem : FactoryItemBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI text;

        private RectTransform _rect;

        public RectTransform Rect { get { return _rect; } }

        private Action<string> _clickCallback;
        private string _path;
        
        public void Setup(string loadPath, Action<string> clickCallback)
        {
            _path = loadPath;
            // Only the bare name, without folder or extension, is displayed. The full path is kept
            // for the callback.
            text.text = Path.GetFileNameWithoutExtension(loadPath);
            _clickCallback = clickCallback;
        }

        void Awake()
        {
            // Rect stays null until Awake has run, so callers must not read it earlier.
            _rect = GetComponent<RectTransform>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _clickCallback?.Invoke(_path);
        }

        protected override void OnReturnToFactory()
        {
            // Clearing these means a click on a pooled row does nothing until Setup runs again.
            _path = "";
            _clickCallback = null;
            base.OnReturnToFactory();
        }
    }
}
