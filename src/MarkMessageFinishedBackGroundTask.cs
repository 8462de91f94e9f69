/*
 * Sends one message as JSON to the service's finishMessage endpoint, with the setting's API token
 * as a bearer token, and turns every non-success status into an exception. RunAsync is the entry
 * point. postAsync is internal, so other code in the assembly can post a message to another path
 * below the same base and get the same status handling. Only a success status reaches the caller
 * as a value; everything else arrives as a faulted task.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Tells the service that a message is finished.
    /// </summary>
    public class MarkMessageFinishedBackGroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public MarkMessageFinishedBackGroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        /// <summary>
        /// The returned task faults on a 404, a 401 or any other non-success status. It also faults
        /// with whatever SendAsync throws when no response arrives.
        /// </summary>
        public Task<HttpStatusCode> RunAsync(EmailMessage emailMessage)
        {
            return postAsync("finishMessage", emailMessage);
        }

        /// <summary>
        /// Posts the message to the path below "api/"; only success statuses come back.
        /// </summary>
        internal async Task<HttpStatusCode> postAsync(string path, EmailMessage emailMessage)
        {
            // Uri(Uri, string) resolves the path relative to the base. For example, a base ending
            // in "/api/" plus "finishMessage" gives ".../api/finishMessage". If the base had no
            // trailing slash, its last segment would be replaced instead.
            Uri uri = new Uri(lorlerixSetting.topicModelBaseUri(), path);

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                LOGGER.Debug(path + " async...");

                // The token goes on each request rather than on the HttpClient's defaults, so the
                // shared client stays untouched by any one setting.
                request.Headers.Add("Authorization", "Bearer " + lorlerixSetting.apiToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(emailMessage), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.StatusCode;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NotFound))
                    {
                        // A 404 and a 401 get fixed German texts that ask the user to check the
                        // server connection or the API key.
                        throw new Exception("Bitte Verbindung zu Server prüfen.");
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        throw new Exception("Bitte Api-Key prüfen, Authentifizierung nicht erfolgreich.");
                    }

                    // Any other status carries the response body. For example, a 500 yields
                    // "Fehler InternalServerError, Fehlermeldung: " followed by the body, since
                    // the enum prints its name.
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Fehler " + response.StatusCode + ", Fehlermeldung: " + content);
                }
            }
        }
    }
}
