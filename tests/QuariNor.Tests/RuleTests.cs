using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using QuariNorHost;
using Xunit;

namespace QuariNor.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    [Collection("addin")]
    public class RuleTests
    {
        /// <summary>
        /// Provides API keys, the base URL and the record of requests it has seen.
        /// </summary>
        private readonly StandInServer server;

        /// <summary>
        /// xUnit passes in the server instance for the "addin" collection.
        /// </summary>
        public RuleTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void SettingsLookup_WalksUpAccountPathsAndPublicFolders()
        {
            // Two settings: account "a" with token k, and a public-folder account "Team" with
            // token t.
            var harness = Harness.Start(server, "{\"lorlerixSettings\":[{\"accountName\":\"a\",\"categoryModelId\":\"m\",\"apiToken\":\"k\"},"
                + "{\"accountName\":\"Team\",\"categoryModelId\":\"m\",\"apiToken\":\"t\"}]}");
            LorlerixSettingsPersister persister = harness.Addon.lorlerixSettingsPersister;
            // Adds a public-folder store whose root holds the folders Team and Other, so
            // folder-based lookup can be tested.
            Store publicFolders = harness.Outlook.Session.Stores.Add(new Store("Public Folders", OlExchangeStoreType.olExchangePublicFolder));
            Folder team = publicFolders.GetRootFolder().Folders.Add("Team");
            Folder other = publicFolders.GetRootFolder().Folders.Add("Other");

            // A path is walked up to its top segment, so "a/b/c" resolves to the setting of "a".
            Assert.Equal("a", persister.loadLorlerixSettings("a/b/c").accountName);
            // An unknown path still returns a setting named after its first segment, "x". That
            // setting simply has no model or token.
            Assert.Equal("x", persister.loadLorlerixSettings("x/y").accountName);
            // A folder below the public folder Team takes the Team setting, so its token is t.
            Assert.Equal("t", persister.loadLorlerixSettings(team.Folders.Add("Inbox")).apiToken);
            // A public folder without a matching setting yields an undefined setting.
            Assert.False(persister.loadLorlerixSettings(other.Folders.Add("Inbox")).isDefined());
            // The Inbox folder resolves to the harness mailbox that owns it.
            Assert.Equal(Harness.Mailbox, persister.loadLorlerixSettings(harness.Inbox).accountName);
        }

        [Fact]
        public void SettingsPane_WrongLoginShowsAMessage_WhitelistPicksBlocks_SaveWithoutModelRemovesTheSetting()
        {
            var harness = Harness.Start(server);
            // The whitelist JSON lists the extra accounts that should get blocks in the settings
            // pane: vertrieb and the public folder Team.
            Properties.Settings.Default.accountWhiteList = "[\"vertrieb@quarinor.example\",\"Team\"]";
            // Creates the public folder Team, with a nested Team subfolder.
            Folder team = harness.Outlook.Session.Stores.Add(new Store("Public Folders", OlExchangeStoreType.olExchangePublicFolder)).GetRootFolder().Folders.Add("Team");
            team.Folders.Add("Team");
            var pane = (UserControl)harness.Addon.CustomTaskPanes[1].Control;
            TextBox[] login = pane.Controls.OfType<TextBox>().ToArray();
            var messages = new List<string>();

            // A login without a password is sent, fails, and shows exactly one message. No scopes
            // are requested afterwards.
            Harness.CloseMessageBox(messages);
            login[0].Text = "anna";
            ((Button)pane.Controls["loginButton"]).PerformClick();
            Harness.Pump(() => messages.Count == 1, "the login message");
            Assert.True(server.Saw("login user=anna"));
            Assert.False(server.Saw("availableScopes"));

            // With the password filled in, the login succeeds and the pane builds its blocks.
            login[1].Text = "geheim";
            ((Button)pane.Controls["loginButton"]).PerformClick();
            Harness.Pump(() => pane.Controls.OfType<ComboBox>().Any(), "the blocks");
            // && binds tighter than ||. So bold labels containing "quarinor" are picked, and any
            // label reading exactly "Team" is picked whether bold or not. Only these two blocks
            // must appear, in this order.
            string[] blocks = pane.Controls.OfType<Label>().Where(label => label.Font.Bold && label.Text.Contains("quarinor") || label.Text == "Team").Select(label => label.Text).ToArray();
            Assert.Equal(new[] { "vertrieb@quarinor.example", "Team" }, blocks);

            Harness.CloseMessageBox(messages);
            pane.Controls.OfType<ComboBox>().First().SelectedIndex = 0;
            // Saving with model index 0 requests an access token for user anna and model
            // kundenservice, and shows the second message.
            pane.Controls.Cast<Control>().OfType<Button>().First(button => button.Name == "saveSettingsButton").PerformClick();
            Harness.Pump(() => server.Saw("accessToken user=anna model=kundenservice") && messages.Count == 2, "the save");
            Assert.True(harness.Addon.lorlerixSettingsPersister.loadLorlerixSettings("vertrieb@quarinor.example").isDefined());

            Harness.CloseMessageBox(messages);
            // Clearing the selection (-1) and saving again removes the mailbox's setting. A third
            // message is shown.
            pane.Controls.OfType<ComboBox>().First().SelectedIndex = -1;
            pane.Controls.Cast<Control>().OfType<Button>().First(button => button.Name == "saveSettingsButton").PerformClick();
            Harness.Pump(() => messages.Count == 3, "the second save");
            Assert.False(harness.Addon.lorlerixSettingsPersister.loadLorlerixSettings("vertrieb@quarinor.example").isDefined());
        }

        [Fact]
        public void Selection_ShowsWhyAMailIsNotProcessed()
        {
            var harness = Harness.Start(server);
            // The Drafts folder of the store that holds the mail "Frage".
            MAPIFolder drafts = harness.Mail("Frage").Parent.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);

            // A selection of two mails is rejected with a message asking for exactly one.
            harness.Select(harness.Mail("Wo bleibt"), harness.Mail("Frage"));
            Assert.Equal("Bitte genau eine Nachricht auswählen.", harness.Error);

            harness.Select(new object());
            // A selected item of an unsupported type is rejected, and the message names its type.
            Assert.Equal("Dieser Elementtyp wird nicht unterstützt: Object", harness.Error);

            // A mail received into Drafts is checked asynchronously, so the test pumps until the
            // error appears.
            harness.Select(Program.Receive(drafts, "<draft@x>", "Anna", "anna@quarinor.example", "Entwurf", "<p>Text</p>"));
            Harness.Pump(() => harness.Error != null, "the error");
            Assert.Equal("Nachrichten in diesem Ordner werden nicht verarbeitet.", harness.Error);

            // A harness with no settings and English as UI language. Its message about the
            // unconnected mailbox comes out in English.
            var unconnected = Harness.Start(server, "{\"lorlerixSettings\":[],\"language\":{\"iso\":\"EN\",\"language\":\"rEnglish\"}}");
            unconnected.Select(unconnected.Mail("Wo bleibt"));
            Assert.Equal("This mailbox is not connected to Lorlerix. Please connect it in the settings.", unconnected.Error);
        }

        [Fact]
        public void Placeholders_AreFilledByFieldIdAndTheRestStayUnresolved()
        {
            // Worked example: name maps to Max and order to 42, so both {order} occurrences become
            // 42. {date} has no field and stays in the text.
            const string text = "{name}: {order} and {order}, {date}";

            string filled = SmartResponse.enrichSmartResponseText(text, new List<MetadataField> { new MetadataField("order", "42"), new MetadataField("name", "Max") });

            Assert.Equal("Max: 42 and 42, {date}", filled);
            // unresolvedVariables lists every placeholder in text order, repeats included.
            Assert.Equal(new[] { "name", "order", "order", "date" }, SmartResponse.unresolvedVariables(text));
            Assert.Equal(new[] { "date" }, SmartResponse.unresolvedVariables(filled));
        }

        [Fact]
        public void EmptyMandatoryField_TurnsRedAndNeitherAnswersNorRunsTheAction()
        {
            // The mandatory field is emptied, then both answering and the action are attempted.
            // Idle lets pending work finish before the test checks that nothing happened.
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));
            Control orderNumber = harness.Field("orderNumber");

            orderNumber.Text = "";
            harness.Find<Button>("createSmartResponseButton").PerformClick();
            harness.Action("Ticket anlegen").PerformClick();
            Harness.Idle();

            // The empty mandatory field is colored with RGB 255,109,106.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 109, 106), orderNumber.BackColor);
            Assert.Null(harness.Draft);
            Assert.False(server.Saw("userAction"));
        }

        [Fact]
        public void AskedFields_AreTheProposalsPlaceholdersAndPickLists_AndCancelSendsNothing()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));
            var asked = new List<string>();

            // The dialog callback records the Tag of every tagged control, which is the field id,
            // and then cancels.
            Harness.AnswerDialog(form =>
            {
                asked.AddRange(form.Controls.OfType<Control>().Where(control => control.Tag != null).Select(control => (string)control.Tag));
                ((Button)form.Controls["cancel"]).PerformClick();
                return true;
            });
            harness.Find<Button>("createSmartResponseButton").PerformClick();
            Harness.Pump(() => asked.Count > 0, "the input dialog");

            // The dialog asks first for the proposal's placeholders, orderNumber and deliveryDate,
            // then for the pick lists, whose ids end in "_selected".
            Assert.Equal(new[] { "orderNumber", "deliveryDate", "product_selected", "shippingMethod_selected" }, asked.ToArray());
            Assert.Null(harness.Draft);
            // After a cancel, no draft is created and no consumption is reported.
            Assert.False(server.Saw("consumeSmartResponse"));
        }

        [Fact]
        public void AnswerFromAnotherMessage_IsNotShown()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            // Proposals whose messageId differs from the shown mail are ignored. The
            // classification stays "Bestellung" and an error is shown instead.
            harness.Pane.updateSmartResponseProposals(new SmartResponseProposals
            {
                messageId = "<other@x>",
                classification = new Classification { label = "Rechnung" }
            });

            Assert.Equal("Bestellung", harness.Find<ComboBox>("classItems").SelectedItem);
            Assert.Equal("Die Antwort gehört zu einer anderen Nachricht.", harness.Error);
        }

        [Fact]
        public void RoutingToAMailbox_MovesTheMailToItsInbox()
        {
            var harness = Harness.Start(server);
            MailItem mail = harness.Mail("Rechnung fehlt");
            harness.Show(mail);

            // Choosing a mailbox address as the topic, and then routing, moves the mail into that
            // mailbox's Inbox.
            harness.Find<ComboBox>("classItems").SelectedItem = "vertrieb@quarinor.example";
            Harness.Pump(() => harness.Find<ComboBox>("classItems").Visible, "the new classification");
            harness.Find<Button>("routingButton").PerformClick();

            Assert.Equal("vertrieb@quarinor.example", mail.Parent.Store.DisplayName);
            Assert.Equal("Inbox", mail.Parent.Name);
            // Routing to another mailbox triggers exactly one send/receive.
            Assert.Equal(1, harness.Outlook.Session.SendAndReceiveCount);
        }

        /// <summary>
        /// Subclass whose only purpose is to give the test access to getTopicXml.
        /// </summary>
        private class MenuRibbon : Ribbon
        {
            public string xml(TopicTreeNode topic) => getTopicXml(topic);
        }

        [Fact]
        public void ProposalMenu_OneResponseLeafIsAButton_OthersAreMenus_LabelsAreMadeSafe()
        {
            // The harness is started but not kept. Only the ribbon built below is examined.
            Harness.Start(server, "{\"lorlerixSettings\":[]}");
            var ribbon = new MenuRibbon();
            var response = new TopicTreeNodeSmartResponse { id = "r1", label = "" };

            // A topic with a single response gives a button. In its label & becomes +, / becomes
            // +, < becomes SMALLER and > becomes GREATER. Its tag is topicId___responseId, here
            // t1___r1.
            string leaf = ribbon.xml(new TopicTreeNode { id = "t1", label = "Offer & Price/Q1 <new>", smartResponses = new[] { response } });
            // A topic with children gives a <menu>. Both the empty topic label and the empty
            // response label become "Ohne Bezeichnung", so the text appears twice.
            string node = ribbon.xml(new TopicTreeNode { id = "t2", label = "", smartResponses = new[] { response }, children = new[] { new TopicTreeNode() } });

            Assert.Contains("label=\"Offer + Price+Q1 SMALLERnewGREATER\"", leaf);
            Assert.Contains("tag=\"t1___r1\"", leaf);
            Assert.StartsWith("<menu", node.Trim());
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(node, "label=\"Ohne Bezeichnung\"").Count);
            // A topic with neither responses nor children yields an empty string.
            Assert.Equal("", ribbon.xml(new TopicTreeNode { id = "t3" }));
        }

        [Fact]
        public void ComposeRibbon_IgnoresATagThatDoesNotSplitInTwo_AndStaysEmptyForAnUnlinkedMailbox()
        {
            var harness = Harness.Start(server);
            harness.OpenReply("Rechnung fehlt");

            // This tag splits into three parts on ___, not two, so it is ignored and no proposal
            // is fetched.
            harness.Ribbon.useSmartResponse(new RibbonControl("idx", "t-standard___p___standard"));
            Harness.Idle();
            Assert.False(server.Saw("smartResponseProposal topic"));

            // In a harness with no linked mailbox, the reply still loads. Loading is done once the
            // reload button is enabled.
            var unlinked = Harness.Start(server, "{\"lorlerixSettings\":[]}");
            unlinked.Mail("Rechnung fehlt").Reply().Display();
            Harness.Pump(() => unlinked.Ribbon.getReloadButtonIsEnabled(null), "the load");
            Assert.False(unlinked.Ribbon.getMenuIsEnabled(null));
            // The menu stays disabled and its XML is an empty customui menu element.
            Assert.Equal("<menu xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\"></menu>", unlinked.Ribbon.getSmartResponseMenu(null));
        }

        /// <summary>
        /// Seven calls covering every background task type, all on the same sample message. Each is
        /// run by errors() against a given setting and client.
        /// </summary>
        private static IEnumerable<Func<LorlerixSetting, HttpClient, Task>> tasks()
        {
            var message = new EmailMessage { messageId = "<m@x>", sender = "a@b" };
            yield return (setting, client) => new FetchSmartResponseBackgroundTask(setting, client).RunAsync(message);
            yield return (setting, client) => new FetchSmartResponseBackgroundTask(setting, client).RunAsync(new FetchSmartResponseProposalCommand("t-standard", "p-standard", "a@b", "DE"));
            yield return (setting, client) => new FetchSmartResponseBackgroundTask(setting, client).RunAsyncDraft(message);
            yield return (setting, client) => new PostLanguageBackgroundTask(setting, client).RunAsync(new PostLanguageCommand { message = message, language = "EN" });
            yield return (setting, client) => new UserActionBackgroundTask(setting, client).RunAsync(new UserActionCommand { actionId = "createTicket", message = message });
            yield return (setting, client) => new MarkMessageFinishedBackGroundTask(setting, client).RunAsync(message);
            yield return (setting, client) => new DeleteSmartResponseProposalBackgroundTask(setting, client).RunAsync(message);
        }

        /// <summary>
        /// Sets the base URL in the global settings, then runs every task and collects the message
        /// of the exception each throws. ThrowsAny fails the test if a task completes without
        /// error.
        /// </summary>
        private static string[] errors(string baseUrl, string apiToken)
        {
            Properties.Settings.Default.lorlerixBaseUrl = baseUrl;
            var setting = new LorlerixSetting { accountName = "a", categoryModelId = "kundenservice", apiToken = apiToken };
            using (var client = new HttpClient())
                return tasks().Select(task => Assert.ThrowsAny<System.Exception>(() => Task.Run(() => task(setting, client)).GetAwaiter().GetResult()).Message).ToArray();
        }

        [Fact]
        public void Tasks_Report401And404AndOtherFailuresInTheirOwnWords()
        {
            Harness.Start(server, "{\"lorlerixSettings\":[]}");

            // A token the server does not accept (401) produces the authentication message, in
            // English or in German.
            Assert.All(errors(server.BaseUrl, "key.00.wrong"), message => Assert.Contains(message, new[]
                { "Authentification failed, please check Api-Key in Lorlerix settings.", "Bitte Api-Key prüfen, Authentifizierung nicht erfolgreich." }));
            // A base URL with an extra "missing/" segment leads to 404, which produces the
            // check-the-URL message.
            Assert.All(errors(server.BaseUrl + "missing/", server.ApiKey("kundenservice")), message => Assert.Contains(message, new[]
                { "Please check URL in Lorlerix settings.", "Bitte Verbindung zu Server prüfen." }));

            var failing = new HttpListener();
            // A free local port gives a listener that answers every request with 503 and a body
            // naming the requested path.
            string failingUrl = "http://localhost:" + StandInServer.FreePort() + "/failing/";
            failing.Prefixes.Add(failingUrl);
            failing.Start();
            ThreadPool.QueueUserWorkItem(state =>
            {
                while (failing.IsListening)
                {
                    HttpListenerContext context;
                    // After Stop, GetContext throws HttpListenerException, which ends the worker
                    // loop.
                    try { context = failing.GetContext(); } catch (HttpListenerException) { return; }
                    context.Response.StatusCode = 503;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("down for " + context.Request.Url.AbsolutePath);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                // Other failures report the status name and the response body. The body shows that
                // every task requests a path under api/ of the base URL.
                Assert.All(errors(failingUrl, "any"), message => Assert.Matches("^(Error:ServiceUnavailable, Error message: |Fehler ServiceUnavailable, Fehlermeldung: )down for /failing/api/", message));
            }
            finally
            {
                // The listener is stopped in finally, so its worker thread exits even when an
                // assertion fails.
                failing.Stop();
            }
        }
    }
}
