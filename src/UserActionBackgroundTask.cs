using System.Net.Http;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Runs a user action for a message and returns the proposals the service gives back.
    /// </summary>
    public class UserActionBackgroundTask
    {
        private LorlerixSetting lorlerixSettings;
        private HttpClient httpClient;

        public UserActionBackgroundTask(LorlerixSetting lorlerixSettings, HttpClient httpClient)
        {
            this.lorlerixSettings = lorlerixSettings;
            this.httpClient = httpClient;
        }

        public Task<SmartResponseProposals> RunAsync(UserActionCommand userActionCommand)
        {
            return new FetchSmartResponseBackgroundTask(lorlerixSettings, httpClient).postAsync("userAction", userActionCommand);
        }
    }
}
