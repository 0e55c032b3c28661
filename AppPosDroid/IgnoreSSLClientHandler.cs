using System.Net.Http;

namespace AppPos.Droid
{
    /// <summary>
    /// An HttpClientHandler that accepts a server certificate only when the platform finds no
    /// error in it, its host name included.
    /// </summary>
    public class IgnoreSSLClientHandler : HttpClientHandler
    {
        public IgnoreSSLClientHandler()
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
