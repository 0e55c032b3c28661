// Stand-in for Android.Net, Android.Net.Wifi and Android.Net.Http (Mono.Android): the head
// imports these namespaces but calls nothing in them; each holds one placeholder type.
namespace Android.Net
{
    public sealed class ConnectivityManager
    {
    }
}

namespace Android.Net.Wifi
{
    public sealed class WifiManager
    {
    }
}

namespace Android.Net.Http
{
    public sealed class SslCertificate
    {
    }
}
