/*
 * Posts a gold-standard classification command as JSON to the topic-model service and returns the
 * proposals it sends back. The constructor keeps the account setting and a shared HttpClient.
 * RunAsync builds the endpoint from the setting's base URI and authorises with the setting's API
 * token. It turns a failed response into an exception whose message depends on the status code.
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
    public class ClassifyGoldStandardBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public ClassifyGoldStandardBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        public async Task<SmartResponseProposals> RunAsync(ClassifyGoldStandardCommand classifyGoldStandardCommand)
        {
            // The base URI ends in "api/", so the relative path is appended after it instead of
            // replacing its last segment.
            Uri uri = new Uri(lorlerixSetting.topicModelBaseUri(), "goldStandardClassification");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                LOGGER.Info("Classify gold standard command async...");
                // The guard skips serialising the command when debug logging is off.
                if (LOGGER.IsDebugEnabled)
                    LOGGER.Debug("Gold Standard Command: " + JsonConvert.SerializeObject(classifyGoldStandardCommand));

                request.Headers.Add("Authorization", "Bearer " + lorlerixSetting.apiToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(classifyGoldStandardCommand), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    // Any 2xx status counts as success, and the body is then read as
                    // SmartResponseProposals.
                    if (response.IsSuccessStatusCode)
                    {
                        SmartResponseProposals smartResponseProposals = await response.Content.ReadAsAsync<SmartResponseProposals>();
                        if (LOGGER.IsDebugEnabled)
                            LOGGER.Debug("Smart Response Proposals: " + JsonConvert.SerializeObject(smartResponseProposals));
                        return smartResponseProposals;
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.NotFound))
                    {
                        throw new Exception("Please check URL in Lorlerix settings.");
                    }
                    else if (response.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        throw new Exception("Authentification failed, please check Api-Key in Lorlerix settings.");
                    }

                    // For statuses other than 404 and 401, the raw response body goes into the
                    // exception message.
                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Error:" + response.StatusCode + ", Error message: " + content);
                }
            }
        }
    }
}
