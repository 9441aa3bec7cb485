// Stand-in for UnityEngine.UIElements.DropdownMenuAction (UIElements): one menu entry; Execute runs its action when its status allows.
using System;

namespace UnityEngine.UIElements
{
    public class DropdownMenuAction : DropdownMenuItem
    {
        [Flags]
        public enum Status
        {
            None = 0,
            Normal = 1,
            Disabled = 2,
            Checked = 4,
            Hidden = 8,
        }

        readonly Action<DropdownMenuAction> m_Action;
        readonly Func<DropdownMenuAction, Status> m_StatusCallback;

        public string name { get; }

        public Status status => m_StatusCallback?.Invoke(this) ?? Status.Normal;

        public DropdownMenuAction(string actionName, Action<DropdownMenuAction> action, Func<DropdownMenuAction, Status> actionStatusCallback)
        {
            name = actionName;
            m_Action = action;
            m_StatusCallback = actionStatusCallback;
        }

        public static Status AlwaysEnabled(DropdownMenuAction a) => Status.Normal;

        public static Status AlwaysDisabled(DropdownMenuAction a) => Status.Disabled;

        /// <summary>The user chooses the entry; a disabled or hidden one does nothing.</summary>
        public void Execute()
        {
            if ((status & (Status.Disabled | Status.Hidden)) == 0)
                m_Action?.Invoke(this);
        }
    }
}
