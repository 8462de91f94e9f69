/*
 * Requests a message's proposals in the language named by a PostLanguageCommand, reusing
 * FetchSmartResponseBackgroundTask's posting under the path "language".
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Asks for a message's proposals in the language the command names.
    /// </summary>
    public class PostLanguageBackgroundTask
    {
        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public PostLanguageBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        public Task<SmartResponseProposals> RunAsync(PostLanguageCommand postLanguageCommand)
        {
            // A fresh fetch task is built on each call, sharing this setting and HttpClient.
            return new FetchSmartResponseBackgroundTask(lorlerixSetting, httpClient).postAsync("language", postLanguageCommand);
        }
    }
}
