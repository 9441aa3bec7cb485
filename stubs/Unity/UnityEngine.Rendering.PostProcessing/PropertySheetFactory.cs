// Stand-in for PropertySheetFactory (post-processing package): one property sheet per shader, made on first use.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (!m_Sheets.TryGetValue(shader, out var sheet))
            {
                sheet = new PropertySheet(new Material(shader));
                m_Sheets[shader] = sheet;
            }
            return sheet;
        }
    }
}
