// Stand-in for UnityEditor.Menu (editor API): plain; keeps which menu items show a check mark.
using System.Collections.Generic;

namespace UnityEditor
{
    public sealed class Menu
    {
        static readonly HashSet<string> s_Checked = new HashSet<string>();

        public static void SetChecked(string menuPath, bool isChecked)
        {
            if (isChecked) s_Checked.Add(menuPath);
            else s_Checked.Remove(menuPath);
        }

    }
}
