// Stand-in for UnityEditor.MonoScript (editor API): a C# script asset; GetClass finds the compiled class named as the file (in the namespace the script declares).
using System;
using System.Text.RegularExpressions;

namespace UnityEditor
{
    public class MonoScript : UnityEngine.Object
    {
        readonly string m_Text;

        internal MonoScript(string text)
        {
            m_Text = text;
        }

        /// <summary>The class of the script, or null when none of the project's assemblies has it.</summary>
        public Type GetClass()
        {
            Match ns = Regex.Match(m_Text, @"\bnamespace\s+([\w.]+)");
            string fullName = ns.Success ? ns.Groups[1].Value + "." + name : name;
            foreach (Type type in TypeCache.AllTypes())
                if (type.FullName == fullName)
                    return type;
            return null;
        }
    }
}
