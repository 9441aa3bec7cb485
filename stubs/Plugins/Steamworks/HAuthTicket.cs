// Stand-in for Steamworks.HAuthTicket (Steamworks.NET): the handle of an auth session ticket; 0 is no ticket.
namespace Steamworks
{
    public struct HAuthTicket
    {
        public static readonly HAuthTicket Invalid = new HAuthTicket(0);

        public uint m_HAuthTicket;

        public HAuthTicket(uint value) => m_HAuthTicket = value;

        public override string ToString() => m_HAuthTicket.ToString();
    }
}
