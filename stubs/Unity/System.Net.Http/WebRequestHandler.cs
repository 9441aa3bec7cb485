// Stand-in for WebRequestHandler (System.Net.Http of the engine's .NET profile): real; an HttpClientHandler whose certificate callback checks the server's certificate; pipelining is kept as a value only.
using System.Net.Security;

namespace System.Net.Http
{
    public class WebRequestHandler : HttpClientHandler
    {
        private RemoteCertificateValidationCallback _serverCertificateValidationCallback;

        public bool AllowPipelining { get; set; }

        public RemoteCertificateValidationCallback ServerCertificateValidationCallback
        {
            get => _serverCertificateValidationCallback;
            set
            {
                _serverCertificateValidationCallback = value;
                ServerCertificateCustomValidationCallback = value == null
                    ? null
                    : (request, certificate, chain, errors) => value(request, certificate, chain, errors);
            }
        }
    }
}
