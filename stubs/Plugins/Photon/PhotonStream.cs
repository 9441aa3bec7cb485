// Stand-in for PhotonStream (PUN classic): the values a view's owner writes in OnPhotonSerializeView, read back in the same order.
using System.Collections.Generic;

public class PhotonStream
{
    readonly List<object> m_Data;
    int m_ReadIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        m_Data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; }

    public bool isReading => !isWriting;

    public void SendNext(object obj)
    {
        if (isWriting) m_Data.Add(obj);
    }

    /// <summary>The next value written, or null past the end.</summary>
    public object ReceiveNext()
    {
        if (isWriting || m_ReadIndex >= m_Data.Count) return null;
        return m_Data[m_ReadIndex++];
    }

    public object[] ToArray() => m_Data.ToArray();
}
