// Stand-in for UnityEditor.GenericMenu (editor API): a context menu; shown, it records its items through GUIDriver, and the item GUIDriver clicks runs its function after the GUI pass, as the editor runs it after the menu closes.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor
{
    public sealed class GenericMenu
    {
        public delegate void MenuFunction2(object userData);

        readonly List<(GUIContent content, bool on, MenuFunction2 func, object userData)> m_Items = new List<(GUIContent, bool, MenuFunction2, object)>();

        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData) => m_Items.Add((content, on, func, userData));

        public void ShowAsContext()
        {
            GUIDriver.Group("Menu");
            bool chosen = false;
            foreach (var item in m_Items)
            {
                GUIDriver.Show((item.on ? "[x] " : "[ ] ") + item.content.text);
                if (!chosen && GUIDriver.TryTake(item.content.text, out _))
                {
                    chosen = true;
                    var picked = item;
                    GUIDriver.Later(() => picked.func(picked.userData));
                }
            }
            GUIDriver.EndGroup();
        }
    }
}
