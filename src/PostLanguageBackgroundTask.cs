using System.Net.Http;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Asks for a message's proposals in the language the command names.
    /// </summary>
    public class PostLanguageBackgroundTask
    {
        private LorlerixSetting lorlerixSettings;
        private HttpClient httpClient;

        public PostLanguageBackgroundTask(LorlerixSetting lorlerixSettings, HttpClient httpClient)
        {
            this.lorlerixSettings = lorlerixSettings;
            this.httpClient = httpClient;
        }

        public Task<SmartResponseProposals> RunAsync(PostLanguageCommand postLanguageCommand)
        {
            return new FetchSmartResponseBackgroundTask(lorlerixSettings, httpClient).postAsync("language", postLanguageCommand);
        }
    }
}
