/*
 * Sends JSON requests through two lazily built static HttpClients: one for the main backend at
 * ApiRoutes.BaseUrl, and one for the TV backend whose base address comes from a stored preference.
 * Get and Post use the main client, while GetTV and PostTV use the TV client. Each call creates
 * its client on first use and sets the Authorization header from Data.Authorization before
 * sending. When a call throws, the client is dropped so the next call builds a new one. The call
 * then returns a BadGateway response if no connection is available, or null otherwise.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace AppPos.Service
{
    public class ApiCaller : IDisposable
    {
        /// <summary>
        /// Shared by every caller and every ApiCaller instance; null means the next Get or Post
        /// must rebuild it.
        /// </summary>
        private static System.Net.Http.HttpClient _httpClient ;
        private static System.Net.Http.HttpClientHandler httpHandler;
        private static System.Net.Http.HttpClientHandler httpHandlerTV;
        private static System.Net.Http.HttpClient _httpClientTV;
        private static void Initialisation()
        {

            httpHandler = new System.Net.Http.HttpClientHandler();
            // The callback accepts a server certificate only when the platform reports no SSL
            // policy errors.
            httpHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            _httpClient = new System.Net.Http.HttpClient(httpHandler);
            // With a 20-minute timeout, a stalled request waits that long before it throws and
            // reaches the catch block.
            _httpClient.Timeout = TimeSpan.FromMinutes(20);


            _httpClient.DefaultRequestHeaders.Accept.Clear();
            // BaseUrl is read here, so relative routes such as ApiRoutes.Login are resolved
            // against it.
            _httpClient.BaseAddress = new Uri(ApiRoutes.BaseUrl);

            _httpClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));


           



            httpHandlerTV = new System.Net.Http.HttpClientHandler();
            httpHandlerTV.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            _httpClientTV = new System.Net.Http.HttpClient(httpHandlerTV);
            _httpClientTV.Timeout = TimeSpan.FromMinutes(20);


            _httpClientTV.DefaultRequestHeaders.Accept.Clear();
            // The TV base address is read from the "ApiCaller.Url_TV" preference each time this
            // runs, with a fixed default; changing the preference only takes effect once the TV
            // client is rebuilt.
            _httpClientTV.BaseAddress = new Uri(Xamarin.Essentials.Preferences.Get("ApiCaller.Url_TV", "https://tv.posbackend.example/api/v1/canalapi/"));

            _httpClientTV.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));



        }
        public static async Task<System.Net.Http.HttpResponseMessage> Post<T>(string url, T model)
        {
            try
            {
                // Calling Initialisation also replaces the TV client, so a failed main-client call
                // resets both clients.
                if (_httpClient is null)
                {
                    Initialisation();
                }

                // The header is set on the shared client's defaults on every call, so a token
                // change in Data.Authorization applies to the next request.
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Authorization", "Basic " + ViewsModels.Data.Authorization);

                // The model is serialised with Newtonsoft.Json into a UTF-8 body with an
                // application/json content type.
                var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                return await _httpClient.PostAsync(url, content);
            }
            catch (Exception)
            {
                // Dropped, not disposed: other requests may still be running on the shared client.
                _httpClient = null; httpHandler = null;
                // When Utility.Connexion_Disponible is false the caller receives a synthetic 502
                // instead of null, so it can tell "offline" apart from other failures.
                if(!ViewsModels.Utility.Connexion_Disponible)
                {
                    return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadGateway);
                }

                // A null result means the request failed while a connection was reported as
                // available, so callers must check for null before reading the response.
                return null;
            }

           
        }
        public static async Task<System.Net.Http.HttpResponseMessage> Get(string url)
        {
            try
            {
                if (_httpClient is null)
                {
                    Initialisation();
                }
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Authorization", "Basic " + ViewsModels.Data.Authorization);

                return await _httpClient.GetAsync(url);
            }
            catch (Exception)
            {
                // Dropped, not disposed: other requests may still be running on the shared client.
                _httpClient = null; httpHandler = null;

                if (!ViewsModels.Utility.Connexion_Disponible)
                {
                    return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadGateway);
                }
                return null;
            }

        }
        /// <summary>
        /// Rebuilds only the TV client, leaving the main client as it is.
        /// </summary>
        private static void InitialisationTV()
        {
          


            httpHandlerTV = new System.Net.Http.HttpClientHandler();
            httpHandlerTV.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; };
            _httpClientTV = new System.Net.Http.HttpClient(httpHandlerTV);
            _httpClientTV.Timeout = TimeSpan.FromMinutes(20);


            _httpClientTV.DefaultRequestHeaders.Accept.Clear();
            _httpClientTV.BaseAddress = new Uri(Xamarin.Essentials.Preferences.Get("ApiCaller.Url_TV", "https://tv.posbackend.example/api/v1/canalapi/"));

            _httpClientTV.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            




        }
        public static async Task<System.Net.Http.HttpResponseMessage> GetTV(string url)
        {
            try
            {
                // Only the TV client is checked, so a failure here never forces the main client to
                // be rebuilt.
                if (_httpClientTV is null)
                {
                    InitialisationTV();
                }

                _httpClientTV.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Authorization", "Basic " + ViewsModels.Data.Authorization);

              
                return await _httpClientTV.GetAsync(url);
            }
            catch (Exception)
            {
                // Dropped, not disposed: other requests may still be running on the shared client.
                _httpClientTV = null; httpHandlerTV = null;

                if (!ViewsModels.Utility.Connexion_Disponible)
                {
                    return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadGateway);
                }


                return null;
            }

        }
        public static async Task<System.Net.Http.HttpResponseMessage> PostTV<T>(string url, T model)
        {
            try
            {
                if (_httpClientTV is null)
                {
                    InitialisationTV();
                }

                _httpClientTV.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Authorization", "Basic " + ViewsModels.Data.Authorization);

                var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                return await _httpClientTV.PostAsync(url, content);
            }
            catch (Exception)
            {
                // Dropped, not disposed: other requests may still be running on the shared client.
                _httpClientTV = null; httpHandlerTV = null;

                if (!ViewsModels.Utility.Connexion_Disponible)
                {
                    return new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadGateway);
                }

                return null;
            }


        }

        /// <summary>
        /// All clients are static, so an instance holds nothing for Dispose to release.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
