/*
 * Holds an editable list of changelog entries as a Unity asset and renders them as TextMeshPro
 * rich text. Each Log writes its date, title and content, and the [CLOGS] placeholder in the
 * content is replaced by the log's formatted change list.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[CreateAssetMenu(fileName = "ChangeLogAsset", menuName = "Assets/ChangeLogAsset")]
public class ChangeLogAsset : ScriptableObject
{
    public List<Log> logs = new List<Log>();
    /// <summary>
    /// Upper bound on how many entries, counted from the start of logs, UI_ChangeLogApply renders.
    /// </summary>
    public int DispalyNumber = 10;

    [System.Serializable]
    public class Log
    {
        public string date = "";
        public string title = "";
        [TextArea]
        public string content = "";
        public List<string> changes = new List<string>();


        /// <summary>
        /// An entry containing [HEADER] becomes a larger bold heading with the marker removed, and
        /// any other entry becomes a bulleted, indented line. A short spacer line goes between
        /// entries but not after the last. For example, ["[HEADER]Fixes", "Crash"] gives the
        /// heading, a spacer and then one bullet.
        /// </summary>
        private string GetChanges()
        {
            var builder = new StringBuilder();

            for (var i = 0; i < changes.Count; i++)
            {
                if (changes[i].Contains("[HEADER]"))
                {
                    builder.Append("<b><size=17>");
                    builder.Append(changes[i].Replace("[HEADER]", ""));
                    builder.Append("</size></b>");
                }
                else
                {
                    builder.Append("<b>o</b><indent=5%>");
                    builder.Append(changes[i]);
                    builder.AppendLine(" </indent>");
                }

                if (i + 1 != changes.Count)
                {
                    builder.AppendLine("<line-height=30%> </line-height>");
                }
            }

            return builder.ToString();
        }

        public void AddLog(ref StringBuilder builder)
        {
            builder.Append("<size=18>");
            builder.Append(date);
            builder.AppendLine("</size>");

            builder.Append("<color=#ff8822>");
            builder.Append(title);
            builder.AppendLine("");
            builder.AppendLine("</color>");

            builder.Append("<color=#aaaaaa>");
            builder.Append(content.Replace("[CLOGS]", GetChanges()));
            builder.AppendLine("</color>");

            builder.AppendLine("");
            builder.AppendLine("");
        }

        /// <summary>
        /// Splits on CRLF, CR or LF and drops empty lines. Pass clear as false to append to the
        /// existing changes instead of replacing them.
        /// </summary>
        public void AddChangesFromString(string s, bool clear = true)
        {
            if (clear)
            {
                changes.Clear();
            }

            string[] splits = s.Split(new string[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < splits.Length; i++)
            {
                changes.Add(splits[i]);
            }
        }
    }
}
