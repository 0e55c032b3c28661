/*
 * Hostname verifier that passes each hostname and SSL session to HttpsURLConnection's default
 * verifier and returns that verdict unchanged.
 */
using Android.Net.Http;
using Java.Lang;
using Java.Security;
using Javax.Net.Ssl;

namespace AppPos.Droid
{
    class IgnoreSSLHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session)
        {
            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }
}
