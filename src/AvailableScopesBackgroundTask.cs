/*
 * Sends a GET to connect/availableScopes under the configured base URL, with the login's token in
 * the Access-Token header, and reads the JSON answer into AvailableScopes. Any non-success status
 * becomes an exception that carries the status and the response body.
 */
using log4net;
using QuariNor.Properties;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Lists the category models the logged-in user may link mailboxes to.
    /// </summary>
    class AvailableScopesBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HttpClient httpClient;

        public AvailableScopesBackgroundTask(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public async Task<AvailableScopes> availableScopes(AccessToken accessToken)
        {
            // The base URL is concatenated rather than resolved, so it must end with a slash.
            Uri uri = new Uri(Settings.Default.lorlerixBaseUrl + "connect/availableScopes");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                request.Headers.Add("Access-Token", accessToken.value);

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<AvailableScopes>();
                    }
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Fehler " + response.StatusCode + ", Fehlermeldung: " + content);
                }
            }
        }
    }
}
