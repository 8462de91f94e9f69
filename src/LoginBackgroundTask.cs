/*
 * Posts the user name and password as JSON to connect/login under the configured base URL, with no
 * auth header, and reads the AccessToken that availableScopes later sends. A failed status throws
 * with the status and the response body.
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
    /// <summary>
    /// Logs a user in and returns the access token for the settings pane's further calls.
    /// </summary>
    class LoginBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HttpClient httpClient;

        public LoginBackgroundTask(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public async Task<AccessToken> login(LoginRequest loginRequest)
        {
            // Like availableScopes, this concatenates the path, so the base URL needs a trailing
            // slash.
            Uri uri = new Uri(Settings.Default.lorlerixBaseUrl + "connect/login");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(loginRequest), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<AccessToken>();
                    }
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Fehler " + response.StatusCode + ", Fehlermeldung: " + content);
                }
            }
        }
    }
}
