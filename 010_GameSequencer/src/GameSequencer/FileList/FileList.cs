/*
 * Shows a pickable list of files for a directory and extension. OpenDirectory gathers matching
 * files, including subfolders, and hires one pooled FileListItem per file. It then arranges the
 * list and shows it. Clicking an item raises OnFileSelected with the full path and then closes the
 * list. Closing returns every hired item to the factory and hides the object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace GameSequencer.FileList
{
    public class FileList : MonoBehaviour
    {
        [SerializeField] [FormerlySerializedAs("_fileListFactory")] private FactoryInspectorSetup<FileListItem> fileListFactory;

        /// <summary>
        /// Tracks every item hired by OpenDirectory, so that ClearAll can hand each one back to the
        /// factory.
        /// </summary>
        private readonly List<FileListItem> _activeItems = new List<FileListItem>();

        [SerializeField] private UI_List list;

        public event Action<string> OnFileSelected;
        
        private void Awake()
        {
            fileListFactory.Setup(20);
        }

        public void OpenDirectory(string path, string extension)
        {
            // The extension is given without its dot. The sort is ascending by last write time, so
            // the oldest file is listed first.
            List<string> files = Directory.GetFiles(path, "*." + extension, SearchOption.AllDirectories)
                .OrderBy(f => new FileInfo(f).LastWriteTime).ToList();

            for (int i = 0; i < files.Count; i++)
            {
                FileListItem item = fileListFactory.Hire();
                // Each item starts at the origin. The list's Arrange call then lays them out.
                item.Rect.anchoredPosition = Vector2.zero;
                item.Setup(files[i], ClickCallback);
                _activeItems.Add(item);
            }
            
            list.Arrange();
            gameObject.SetActive(true);
        }

        void ClickCallback(string obj)
        {
            // Handlers run before Close, while the items are still active.
            OnFileSelected?.Invoke(obj);
            Close();
        }

        public void Close()
        {
            ClearAll();
            gameObject.SetActive(false);
        }
        
        void ClearAll()
        {
            for (int i = 0; i < _activeItems.Count; i++)
            {
                _activeItems[i].ForceReturnToFactory();
            }
            // The list is emptied only after every item is returned, so the next OpenDirectory
            // starts from an empty set.
            _activeItems.Clear();
        }
        
    }
}
