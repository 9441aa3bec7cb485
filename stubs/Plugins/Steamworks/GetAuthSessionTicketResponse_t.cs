// Stand-in for Steamworks.GetAuthSessionTicketResponse_t (Steamworks.NET): the callback result telling whether a ticket is ready.
namespace Steamworks
{
    public struct GetAuthSessionTicketResponse_t
    {
        public HAuthTicket m_hAuthTicket;
        public EResult m_eResult;
    }
}
