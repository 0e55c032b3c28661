// Stand-in for the Java types the head uses (Mono.Android bindings): Java.Lang.Object,
// Javax.Net.Ssl.IHostnameVerifier / ISSLSession / HttpsURLConnection.DefaultHostnameVerifier, and
// a placeholder in Java.Security (imported, nothing called).
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Security
{
    public sealed class KeyStore
    {
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession
    {
    }

    public interface IHostnameVerifier
    {
        bool Verify(string hostname, ISSLSession session);
    }

    public class HttpsURLConnection
    {
        /// <summary>
        /// The device's verifier. No TLS session or certificate exists here, so this stand-in
        /// verifies no host: it refuses every one.
        /// </summary>
        public static IHostnameVerifier DefaultHostnameVerifier { get; } = new Default();

        private sealed class Default : IHostnameVerifier
        {
            public bool Verify(string hostname, ISSLSession session) => false;
        }
    }
}
