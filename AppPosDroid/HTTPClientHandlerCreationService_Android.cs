/*
 * Registered with the Xamarin.Forms dependency service, it gives shared code an HttpClientHandler
 * by creating a new IgnoreSSLClientHandler on every call.
 */
using AppPos.Service;
using System.Net.Http;
[assembly: Xamarin.Forms.Dependency(typeof(AppPos.Droid.HTTPClientHandlerCreationService_Android))]

namespace AppPos.Droid
{
    public class HTTPClientHandlerCreationService_Android : IHTTPClientHandlerCreationService
    {
        public HttpClientHandler GetInsecureHandler()
        {
            return new IgnoreSSLClientHandler();
        }
    }
}
