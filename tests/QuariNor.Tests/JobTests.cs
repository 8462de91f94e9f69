using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace QuariNor.Tests
{
    /// <summary>
    /// One test a job, each through the add-in as its start joins it.
    /// </summary>
    [Collection("addin")]
    public class JobTests
    {
        private readonly StandInServer server;

        public JobTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void Start_MakesPanesAndRibbonsAndSyncsCategoriesOfPrimaryMailboxes()
        {
            var harness = Harness.Start(server, "{\"lorlerixSettings\":[{\"accountName\":\"" + Harness.Mailbox
                + "\",\"categoryModelId\":\"kundenservice\",\"apiToken\":\"" + server.ApiKey("kundenservice") + "\",\"syncCategoriesIsActivated\":true},"
                + "{\"accountName\":\"vertrieb@quarinor.example\",\"categoryModelId\":\"vertrieb\",\"apiToken\":\"" + server.ApiKey("vertrieb") + "\",\"syncCategoriesIsActivated\":true}]}");
            Store[] stores = harness.Outlook.Session.Stores.Cast<Store>().ToArray();

            Harness.Pump(() => stores[0].Categories.Count > 0, "the category sync");

            Assert.IsType<SmartResponseControl>(harness.Addon.CustomTaskPanes[0].Control);
            Assert.IsType<SettingsControl>(harness.Addon.CustomTaskPanes[1].Control);
            Assert.Contains("onLoad=\"Ribbon_Load\"", harness.Ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            Assert.Contains("getSmartResponseMenu", harness.Ribbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
            Assert.Contains("Rechnung", stores[0].Categories.Cast<Category>().Select(category => category.Name));
            Assert.Equal(0, stores[1].Categories.Count);
        }

        [Fact]
        public void SelectMail_ShowsTopicProposalsNoteFieldsActionsAndSenderCount()
        {
            var harness = Harness.Start(server);

            harness.Show(harness.Mail("Wo bleibt"));

            Assert.Equal("Bestellung", harness.Find<ComboBox>("classItems").SelectedItem);
            Assert.Equal(new[] { "Lieferstatus", "Stornierung" }, harness.Find<ComboBox>("smartResponseItems").Items.Cast<SmartResponse>().Select(proposal => proposal.label));
            Assert.Equal("Lieferstatus im Shop prüfen.", harness.Find<Label>("internalNote").Text);
            Assert.Equal("100234", harness.Field("orderNumber").Text);
            Assert.Equal("2 Nachrichten", harness.Find<Label>("numberMessagesSender").Text);
            Assert.NotNull(harness.Action("Ticket anlegen"));
        }

        [Fact]
        public void AnswerMail_RepliesWithTheProposalFilledInAndReportsIt()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            Harness.FillFields(new Dictionary<string, string> { { "deliveryDate", "Freitag" } });
            harness.Find<Button>("createSmartResponseButton").PerformClick();
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<order-1@kunde.example> proposal=p-order-status"), "the consume call");

            MailItem reply = harness.Draft;
            Assert.Equal("RE: Wo bleibt meine Bestellung 100234?", reply.Subject);
            Assert.Equal("max@kunde.example", reply.To);
            Assert.Contains("<body>Guten Tag Max Muster,<br><br>Ihre Bestellung 100234 (Kaffeemaschine) ist unterwegs und kommt voraussichtlich am Freitag an.", reply.HTMLBody);
            Assert.False(harness.Mail("Wo bleibt").UnRead);
        }
    }
}
