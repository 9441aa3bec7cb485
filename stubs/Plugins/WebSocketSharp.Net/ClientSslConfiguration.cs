// Stand-in for WebSocketSharp.Net.ClientSslConfiguration (websocket-sharp): the TLS settings of a secure connection;
// the certificate check is used when connecting, the protocols are kept.
using System.Net.Security;
using System.Security.Authentication;

namespace WebSocketSharp.Net
{
    public class ClientSslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }

        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
    }
}
