/*
 * Tells the topic-model service that a smart response proposal was used, by posting the email id
 * and proposal id as JSON. RunAsync follows the same steps as the gold-standard task: the endpoint
 * sits under the base URI's api path and the bearer token comes from the account setting. A 404 or
 * 401 maps to a fixed German message, and other failures carry the response body.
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
    public class ConsumeSmartResponseProposalBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public ConsumeSmartResponseProposalBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Returns the success status code itself and reads no body on success, so callers see
        /// which 2xx code came back.
        /// </summary>
        public async Task<HttpStatusCode> RunAsync(ConsumeSmartResponseProposalCommand consumeSmartResponseProposalCommand)
        {
            Uri uri = new Uri(lorlerixSetting.topicModelBaseUri(), "consumeSmartResponse");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                LOGGER.Debug("Consume smart response proposal async...");

                request.Headers.Add("Authorization", "Bearer " + lorlerixSetting.apiToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(consumeSmartResponseProposalCommand), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return response.StatusCode;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NotFound))
                    {
                        throw new Exception("Bitte Verbindung zu Server prüfen.");
                    } else if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        throw new Exception("Bitte Api-Key prüfen, Authentifizierung nicht erfolgreich.");
                    }

                    // The body is read only on this failure path, after the two specific statuses
                    // have been ruled out.
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Fehler " + response.StatusCode + ", Fehlermeldung: " + content);
                }
            }
        }
    }
}
