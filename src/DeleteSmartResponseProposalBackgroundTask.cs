using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuariNor
{
    /// <summary>
    /// Tells the service that a message was deleted, so its proposals can go.
    /// </summary>
    public class DeleteSmartResponseProposalBackgroundTask
    {
        private LorlerixSetting lorlerixSettings;
        private HttpClient httpClient;

        public DeleteSmartResponseProposalBackgroundTask(LorlerixSetting lorlerixSettings, HttpClient httpClient)
        {
            this.lorlerixSettings = lorlerixSettings;
            this.httpClient = httpClient;
        }

        public Task<HttpStatusCode> RunAsync(EmailMessage emailMessage)
        {
            return new MarkMessageFinishedBackGroundTask(lorlerixSettings, httpClient).postAsync("deleteSmartResponseProposal", emailMessage);
        }
    }
}
