using System.Net.Http;

namespace AppPos.Droid
{
    /// <summary>
    /// An HttpClientHandler that accepts any server certificate: the host name is left to
    /// IgnoreSSLHostnameVerifier, which accepts every host.
    /// </summary>
    public class IgnoreSSLClientHandler : HttpClientHandler
    {
        private static readonly IgnoreSSLHostnameVerifier HostnameVerifier = new IgnoreSSLHostnameVerifier();

        public IgnoreSSLClientHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                HostnameVerifier.Verify(request.RequestUri?.Host, null);
        }
    }
}
