/*
 * Platform service that supplies the HttpClientHandler used for HTTP calls.
 */
using System.Net.Http;

namespace AppPos.Service
{
    public interface IHTTPClientHandlerCreationService
    {
        HttpClientHandler GetInsecureHandler();
    }
}
