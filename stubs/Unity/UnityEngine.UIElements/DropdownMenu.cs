// Stand-in for UnityEngine.UIElements.DropdownMenu (UIElements): keeps its actions and separators in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class DropdownMenu
    {
        readonly List<DropdownMenuItem> m_Items = new List<DropdownMenuItem>();

        public List<DropdownMenuItem> MenuItems() => m_Items;

        public void AppendAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, DropdownMenuAction.Status> actionStatusCallback)
        {
            m_Items.Add(new DropdownMenuAction(actionName, action, actionStatusCallback));
        }

        public void AppendSeparator(string subMenuPath = null)
        {
            m_Items.Add(new DropdownMenuSeparator(subMenuPath ?? ""));
        }
    }

    public abstract class DropdownMenuItem
    {
    }

    public class DropdownMenuSeparator : DropdownMenuItem
    {
        public string subMenuPath { get; }

        public DropdownMenuSeparator(string subMenuPath) => this.subMenuPath = subMenuPath;
    }
}
