/*
 * Obtains Steam auth session tickets and hands them to callers once Steam answers.
 * RequestAuthSessionTicket gets a ticket, hex-encodes it and stores the caller's callbacks in the
 * static _pending map under the ticket handle. The response callback, registered at instance
 * setup, starts a coroutine that matches the response to that entry and calls success or failure.
 * On success the caller gets a SessionTicket and becomes responsible for cancelling it through
 * Dispose; on failure, or when no request matches, the ticket is cancelled here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Bounce.Singletons;

using Steamworks;

public class SteamAuth : SimpleSingletonBehaviour<SteamAuth>
{
    private class Pending
    {
        public string Ticket;
        public Action<SessionTicket> OnSuccess;
        public Action<EResult> OnFailed;
    }

    /// <summary>
    /// Keyed by ticket handle and shared between the static request method and the instance
    /// callback.
    /// </summary>
    static Dictionary<uint, Pending> _pending = new Dictionary<uint, Pending>();
    static Callback<GetAuthSessionTicketResponse_t> _getAuthSessionTicketResponse;

    protected override void OnInstanceSetup()
    {
        // Responses are only handled once this setup has run; the static field keeps the
        // registration referenced.
        _getAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);
    }

    public class SessionTicket : IDisposable
    {
        public readonly string Ticket;

        private HAuthTicket _ticket;
        private bool _disposed;

        public SessionTicket( string ticket, HAuthTicket hticket )
        {
            Ticket = ticket;
            _ticket = hticket;
        }

        /// <summary>
        /// Guarded by _disposed, so repeated calls cancel the ticket only once.
        /// </summary>
        public void Dispose()
        {
            if ( _disposed == false )
            {
                SteamUser.CancelAuthTicket( _ticket );
                _disposed = true;
            }
        }
    }

    public static void RequestAuthSessionTicket( Action<SessionTicket> onSuccess, Action<EResult> onFailed )
    {
        // Create a Hex string of the auth ticket
        byte[] vTicket = new byte[1024];
        // Fills the buffer with the ticket bytes; ticketSize is the number of bytes actually
        // written, and the returned handle identifies the ticket.
        var vCbTicket = SteamUser.GetAuthSessionTicket( vTicket, 1024, out uint ticketSize );
        // Only the written bytes are encoded. For example, bytes 0x0A, 0xFF become "0A-FF" and
        // then "0AFF".
        var hexTicket = BitConverter.ToString( vTicket, 0, (Int32)ticketSize ).Replace( "-", string.Empty );

        // Dictionary.Add throws if this handle is already pending.
        _pending.Add( vCbTicket.m_HAuthTicket, new Pending()
        {
            Ticket = hexTicket,
            OnSuccess = onSuccess,
            OnFailed = onFailed
        } );
    }

    private void OnGetAuthSessionTicketResponse( GetAuthSessionTicketResponse_t pCallback )
    {
        StartCoroutine( WaitOnCallback( pCallback ) );
    }

    private static IEnumerator WaitOnCallback( GetAuthSessionTicketResponse_t pCallback )
    {
        const int maxAttempts = 15;
        const float timePerAttempt = 1;

        int attempts = 0;
        // Polls once a second, up to 15 times, for a pending entry with this handle, so a response
        // is still matched if its entry appears within that window.
        uint key = pCallback.m_hAuthTicket.m_HAuthTicket;
        while ( attempts < maxAttempts )
        {
            if ( _pending.TryGetValue( key, out var pending ) )
            {
                if ( pCallback.m_eResult == EResult.k_EResultOK )
                {
                    pending.OnSuccess( new SessionTicket( pending.Ticket, pCallback.m_hAuthTicket ) );
                }
                else
                {
                    pending.OnFailed( pCallback.m_eResult );
                    // A failed ticket is cancelled here. On success, cancelling is left to the
                    // SessionTicket's Dispose.
                    SteamUser.CancelAuthTicket( pCallback.m_hAuthTicket );
                }

                _pending.Remove( key );
                break;
            }

            attempts++;
            yield return new WaitForSeconds( timePerAttempt );
        }
        
        // This is reached only when no match was found, because a match breaks out before attempts
        // is incremented.
        if ( attempts >= maxAttempts )
        {
            SteamUser.CancelAuthTicket( pCallback.m_hAuthTicket );
            _pending.Remove( key );
            Debug.LogWarning( "Recieved RequestAuthSessonTicket respose for unknown request. There are probably two clients open" );
        }
    }
}
