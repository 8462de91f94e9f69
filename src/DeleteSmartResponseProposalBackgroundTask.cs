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
        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;

        public DeleteSmartResponseProposalBackgroundTask(LorlerixSetting lorlerixSetting, HttpClient httpClient)
        {
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
        }

        public Task<HttpStatusCode> RunAsync(EmailMessage emailMessage)
        {
            return new MarkMessageFinishedBackGroundTask(lorlerixSetting, httpClient).postAsync("deleteSmartResponseProposal", emailMessage);
        }
    }
}
