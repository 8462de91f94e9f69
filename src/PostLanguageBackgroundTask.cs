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
    /// Asks for a message's proposals in the language the command names.
    /// </summary>
    public class PostLanguageBackgroundTask
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LorlerixSetting lorlerixSettings;
        private HttpClient httpClient;

        public PostLanguageBackgroundTask(LorlerixSetting lorlerixSettings, HttpClient httpClient)
        {
            this.lorlerixSettings = lorlerixSettings;
            this.httpClient = httpClient;
        }

        public async Task<SmartResponseProposals> RunAsync(PostLanguageCommand postLanguageCommand)
        {
            // Resolves against the "api/" base to ".../api/language".
            Uri uri = new Uri(lorlerixSettings.topicModelBaseUri(), "language");

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                LOGGER.Info("PostLanguage command async...");

                request.Headers.Add("Authorization", "Bearer " + lorlerixSettings.apiToken);
                request.Content = new StringContent(JsonConvert.SerializeObject(postLanguageCommand), Encoding.UTF8, "application/json");

                using (HttpResponseMessage response = await httpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsAsync<SmartResponseProposals>();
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
