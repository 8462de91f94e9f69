using System.Net.Http;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Runs a user action for a message and returns the proposals the service gives back.
    /// </summary>
    public class UserActionBackgroundTask
    {
        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public UserActionBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        public Task<SmartResponseProposals> RunAsync(UserActionCommand userActionCommand)
        {
            return new FetchSmartResponseBackgroundTask(lorlerixSetting, httpClient).postAsync("userAction", userActionCommand);
        }
    }
}
