/*
 * Exchanges a user access token for an API key bound to one category model. connect posts the
 * model id as JSON with the token in an Access-Token header and returns the key the server sends
 * back.
 */
using log4net;
using QuariNor.Properties;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace QuariNor
{
    class RetrieveApiKeyBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HttpClient httpClient;

        public RetrieveApiKeyBackgroundTask(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public async Task<ApiKey> connect(CategoryModel categoryModel, AccessToken accessToken)
        {
            // The URL is built by string concatenation, so the configured base URL needs its
            // trailing slash; this endpoint sits outside the api path the other tasks use.
            Uri uri = new Uri(Settings.Default.lorlerixBaseUrl + "connect/accessToken");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Headers.Add("Access-Token", accessToken.value);
                request.Content = new StringContent(JsonConvert.SerializeObject(new ConnectRequest { categoryModelId = categoryModel.categoryModelId }), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<ApiKey>();
                    }
                    // Every failed status, 401 and 404 included, ends in the same message with the
                    // status and the response body.
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Fehler " + response.StatusCode + ", Fehlermeldung: " + content);
                }
            }
        }
    }
}
