/*
 * Posts a JSON-serialized command to a path under the topic-model API, with the stored API token
 * as a Bearer header, and reads back SmartResponseProposals. The three public entry points differ
 * only in the path and the command they pass to postAsync. A not-found answer points to the URL in
 * the settings and an unauthorized one to the API key; any other failure carries the status and
 * the body.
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
    /// Asks the service for reply proposals: for a received message, for one chosen proposal with
    /// its attachments, or for a draft.
    /// </summary>
    public class FetchSmartResponseBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public FetchSmartResponseBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        public Task<SmartResponseProposals> RunAsync(EmailMessage emailMessage)
        {
            return postAsync("smartResponseProposals", emailMessage);
        }

        public Task<SmartResponseProposals> RunAsync(FetchSmartResponseProposalCommand fetchSmartResponseProposalCommand)
        {
            return postAsync("smartResponseProposal", fetchSmartResponseProposalCommand);
        }

        public Task<SmartResponseProposals> RunAsyncDraft(EmailMessage emailMessage)
        {
            return postAsync("draftSmartResponseProposals", emailMessage);
        }

        /// <summary>
        /// Posts the command to the path below "api/" and reads the proposals the service answers.
        /// </summary>
        internal async Task<SmartResponseProposals> postAsync(string path, object command)
        {
            // Resolves against the "api/" base, e.g. to ".../api/smartResponseProposals".
            Uri uri = new Uri(lorlerixSetting.topicModelBaseUri(), path);

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                LOGGER.Info("Fetch smart responses async from " + path + "...");

                // Unlike the login calls, this one sends the account's API token, not a user
                // access token.
                request.Headers.Add("Authorization", "Bearer " + lorlerixSetting.apiToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(command), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        SmartResponseProposals smartResponseProposals = await response.Content.ReadAsAsync<SmartResponseProposals>();
                        // The guard keeps the proposals from being serialized a second time when
                        // debug logging is off.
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

                    string content = await response.Content.ReadAsStringAsync();
                    throw new Exception("Error:" + response.StatusCode + ", Error message: " + content);
                }
            }
        }
    }
}
