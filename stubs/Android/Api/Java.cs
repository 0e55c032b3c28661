// Stand-in for the Java types the head uses (Mono.Android bindings): Java.Lang.Object,
// Javax.Net.Ssl.IHostnameVerifier / ISSLSession, and a placeholder in Java.Security (imported,
// nothing called).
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
}
