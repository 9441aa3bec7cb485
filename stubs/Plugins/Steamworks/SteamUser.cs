// Stand-in for Steamworks.SteamUser (Steamworks.NET): the local Steam user and its auth session tickets.
// The user's SteamID64 is the setting STEAM_USER_ID (environment), 76561197960265729 if unset.
// Ticket format (what the backend stand-in checks; the client sends it as upper-case hex), 16 bytes:
//   bytes 0-3   ASCII "STK1"
//   bytes 4-11  the user's SteamID64, unsigned little-endian
//   bytes 12-15 the ticket handle, unsigned little-endian
// The GetAuthSessionTicketResponse_t (k_EResultOK) comes with the next SteamAPI.RunCallbacks.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
    public static class SteamUser
    {
        internal const int TicketSize = 16;

        static readonly HashSet<uint> s_ActiveTickets = new HashSet<uint>();
        static uint s_LastTicket;

        internal static ulong LocalSteamId =>
            ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id) ? id : 76561197960265729UL;

        public static CSteamID GetSteamID() => new CSteamID(LocalSteamId);

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            if (!SteamAPI.Initialized || pTicket == null || cbMaxTicket < TicketSize || pTicket.Length < TicketSize)
            {
                pcbTicket = 0;
                return HAuthTicket.Invalid;
            }
            uint handle;
            lock (s_ActiveTickets)
            {
                handle = ++s_LastTicket;
                s_ActiveTickets.Add(handle);
            }
            Encoding.ASCII.GetBytes("STK1", 0, 4, pTicket, 0);
            BinaryPrimitives.WriteUInt64LittleEndian(pTicket.AsSpan(4), LocalSteamId);
            BinaryPrimitives.WriteUInt32LittleEndian(pTicket.AsSpan(12), handle);
            pcbTicket = TicketSize;
            var ticket = new HAuthTicket(handle);
            SteamAPI.Post(new GetAuthSessionTicketResponse_t { m_hAuthTicket = ticket, m_eResult = EResult.k_EResultOK });
            return ticket;
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            lock (s_ActiveTickets) s_ActiveTickets.Remove(hAuthTicket.m_HAuthTicket);
        }
    }
}
