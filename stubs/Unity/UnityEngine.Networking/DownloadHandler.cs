// Stand-in for DownloadHandler (engine core): real; holds the bytes of a response and reads them as UTF-8 text.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;

        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);

        public void Dispose() => m_Data = null;
    }
}
