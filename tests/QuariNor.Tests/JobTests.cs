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

        /// <summary>
        /// xUnit passes in the server instance for the "addin" collection.
        /// </summary>
        public JobTests(StandInServer server)
        {
            this.server = server;
        }

        [Fact]
        public void Start_MakesPanesAndRibbonsAndSyncsCategoriesOfPrimaryMailboxes()
        {
            // Links two accounts: the harness mailbox to the kundenservice model and vertrieb to
            // the vertrieb model, both with category sync on. The tokens come from server.ApiKey
            // for the matching model, so the server accepts them.
            var harness = Harness.Start(server, "{\"lorlerixSettings\":[{\"accountName\":\"" + Harness.Mailbox
                + "\",\"categoryModelId\":\"kundenservice\",\"apiToken\":\"" + server.ApiKey("kundenservice") + "\",\"syncCategoriesIsActivated\":true},"
                + "{\"accountName\":\"vertrieb@quarinor.example\",\"categoryModelId\":\"vertrieb\",\"apiToken\":\"" + server.ApiKey("vertrieb") + "\",\"syncCategoriesIsActivated\":true}]}");
            // The stores are captured once. stores[0] is the mailbox whose categories are expected
            // to sync, and stores[1] is the other store.
            Store[] stores = harness.Outlook.Session.Stores.Cast<Store>().ToArray();

            // Category sync finishes after Start returns, so the test pumps until the first store
            // has at least one category.
            Harness.Pump(() => stores[0].Categories.Count > 0, "the category sync");

            // The pane order is fixed: index 0 is the smart-response pane and index 1 is the
            // settings pane. The settings tests reach the settings pane through index 1.
            Assert.IsType<SmartResponseControl>(harness.Addon.CustomTaskPanes[0].Control);
            Assert.IsType<SettingsControl>(harness.Addon.CustomTaskPanes[1].Control);
            // Each ribbon id returns its own custom UI XML. The explorer ribbon must wire the
            // Ribbon_Load callback, and the compose ribbon must offer the dynamic proposal menu.
            Assert.Contains("onLoad=\"Ribbon_Load\"", harness.Ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            Assert.Contains("getSmartResponseMenu", harness.Ribbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
            // "Rechnung" is one of the topics the server's kundenservice model returns.
            Assert.Contains("Rechnung", stores[0].Categories.Cast<Category>().Select(category => category.Name));
            // The second store must still have no categories, even though the second setting also
            // turns sync on.
            Assert.Equal(0, stores[1].Categories.Count);
        }

        [Fact]
        public void SelectMail_ShowsTopicProposalsNoteFieldsActionsAndSenderCount()
        {
            // Starting without a settings string uses the harness's default configuration, which
            // the following job tests share.
            var harness = Harness.Start(server);

            // Show selects the mail whose subject contains "Wo bleibt" and displays the server's
            // analysis of it in the pane.
            harness.Show(harness.Mail("Wo bleibt"));

            Assert.Equal("Bestellung", harness.Find<ComboBox>("classItems").SelectedItem);
            // Proposals are listed in the order the server sends them, and each combo item is a
            // SmartResponse object rather than a string.
            Assert.Equal(new[] { "Lieferstatus", "Stornierung" }, harness.Find<ComboBox>("smartResponseItems").Items.Cast<SmartResponse>().Select(proposal => proposal.label));
            Assert.Equal("Lieferstatus im Shop prüfen.", harness.Find<Label>("internalNote").Text);
            // The metadata field orderNumber is filled from the analysis, here with 100234 taken
            // from the mail.
            Assert.Equal("100234", harness.Field("orderNumber").Text);
            Assert.Equal("2 Nachrichten", harness.Find<Label>("numberMessagesSender").Text);
            Assert.NotNull(harness.Action("Ticket anlegen"));

            // Records each control's Top, widens the pane by 10 pixels, and requires every Top to
            // stay the same. A resize must not shift the layout vertically.
            int[] tops = harness.Pane.Controls.Cast<Control>().Select(control => control.Top).ToArray();
            harness.Pane.Width += 10;
            Assert.Equal(tops, harness.Pane.Controls.Cast<Control>().Select(control => control.Top).ToArray());
        }

        [Fact]
        public void AnswerMail_RepliesWithTheProposalFilledInAndReportsIt()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            // The field value is registered before the click because the input dialog for missing
            // fields opens during the click.
            Harness.FillFields(new Dictionary<string, string> { { "deliveryDate", "Freitag" } });
            harness.Find<Button>("createSmartResponseButton").PerformClick();
            // Answering reports the consumption of the proposal to the server, with the mail's
            // Message-ID and the proposal id. The test waits for that report.
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<order-1@kunde.example> proposal=p-order-status"), "the consume call");

            MailItem reply = harness.Draft;
            // The reply takes the original subject with the "RE: " prefix.
            Assert.Equal("RE: Wo bleibt meine Bestellung 100234?", reply.Subject);
            Assert.Equal("max@kunde.example", reply.To);
            // The body shows every placeholder resolved: the salutation, 100234 and Kaffeemaschine
            // from the mail's fields, and Freitag from the filled-in field.
            Assert.Contains("<body>Guten Tag Max Muster,<br><br>Ihre Bestellung 100234 (Kaffeemaschine) ist unterwegs und kommt voraussichtlich am Freitag an.", reply.HTMLBody);
            // Answering also marks the original mail as read.
            Assert.False(harness.Mail("Wo bleibt").UnRead);
        }
        [Fact]
        public void Settings_LogInAndSaveStoresAnApiKeyPerMailbox()
        {
            // An empty settings list means no mailbox is linked until the user logs in and saves.
            var harness = Harness.Start(server, "{\"lorlerixSettings\":[]}");
            var pane = (UserControl)harness.Addon.CustomTaskPanes[1].Control;
            // The first two text boxes of the settings pane are the user name and the password.
            TextBox[] login = pane.Controls.OfType<TextBox>().ToArray();
            login[0].Text = "anna";
            login[1].Text = "geheim";

            ((Button)pane.Controls["loginButton"]).PerformClick();
            // After a successful login the pane builds one block, with a model combo box, for each
            // mailbox. The two mailboxes produce two combo boxes.
            Harness.Pump(() => pane.Controls.OfType<ComboBox>().Count() == 2, "a block per mailbox");
            // Only the first mailbox gets a model (index 0, which the asserts below show is
            // kundenservice). The second is left unselected.
            pane.Controls.OfType<ComboBox>().First().SelectedIndex = 0;
            var messages = new List<string>();
            // Registers a handler that records the text of the next message box and closes it. It
            // must be registered before the click that shows the box.
            Harness.CloseMessageBox(messages);
            pane.Controls.Cast<Control>().OfType<Button>().First(button => button.Name == "saveSettingsButton").PerformClick();
            // Saving is asynchronous. It is done once the persister reports a configuration and
            // the one confirmation message has been recorded.
            Harness.Pump(() => harness.Addon.lorlerixSettingsPersister.isConfigured() && messages.Count == 1, "the saved settings");

            // The saved setting holds the chosen model and the key the server issued for it.
            LorlerixSetting saved = harness.Addon.lorlerixSettingsPersister.loadLorlerixSettings(Harness.Mailbox);
            Assert.Equal("kundenservice", saved.categoryModelId);
            Assert.Equal(server.ApiKey("kundenservice"), saved.apiToken);
            // The mailbox without a model gets no defined setting.
            Assert.False(harness.Addon.lorlerixSettingsPersister.loadLorlerixSettings("vertrieb@quarinor.example").isDefined());
            // The settings are also written as JSON into the application's connection-parameters
            // setting.
            Assert.Contains("\"categoryModelId\":\"kundenservice\"", Properties.Settings.Default.lorlerixConnectionParameters);
        }

        [Fact]
        public void RespondWithSalutation_RepliesWithTheSalutationAndReportsIt()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Rechnung fehlt"));

            // Answering with only the salutation also reports a consume call, here for the
            // salutation proposal p-salutation.
            harness.Find<Button>("respondWithSalutation").PerformClick();
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<invoice-1@firma.example> proposal=p-salutation"), "the consume call");

            Assert.Equal("erika@firma.example", harness.Draft.To);
            // The body starts with the salutation and two line breaks followed directly by <hr>,
            // so no response text is placed between them.
            Assert.StartsWith("<html><body>Guten Tag Erika Beispiel,<br><br><hr>", harness.Draft.HTMLBody);
        }

        [Fact]
        public void GoldStandard_AnotherTopicReclassifiesTheMail()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Rechnung fehlt"));

            // Choosing a different topic in the combo box reclassifies the mail. The pump waits
            // until the combo box is visible again.
            harness.Find<ComboBox>("classItems").SelectedItem = "Reklamation";
            Harness.Pump(() => harness.Find<ComboBox>("classItems").Visible, "the new classification");

            // The server is sent the correction as a gold-standard label for this Message-ID.
            Assert.True(server.Saw("goldStandardClassification messageId=<invoice-1@firma.example> label=Reklamation"));
            Assert.Equal("Reklamation", harness.Find<ComboBox>("classItems").SelectedItem);
            // The internal note switches to the note of the new topic.
            Assert.Equal("Anhänge gehen mit.", harness.Find<Label>("internalNote").Text);
        }

        [Fact]
        public void Routing_MovesTheMailToTheInboxFolderNamedLikeTheTopic()
        {
            var harness = Harness.Start(server);
            MailItem mail = harness.Mail("Rechnung fehlt");
            harness.Show(mail);

            // Routing needs no pump. The mail is moved at once into a subfolder of the Inbox named
            // after the current topic, Rechnung.
            harness.Find<Button>("routingButton").PerformClick();

            Assert.Equal("Rechnung", mail.Parent.Name);
            Assert.Equal(harness.Inbox, mail.Parent.Parent);
            // Routing leaves the mail unread, unlike answering or finishing.
            Assert.True(mail.UnRead);
        }

        [Fact]
        public void Finish_TellsTheServerAndMovesTheMailToErledigt()
        {
            var harness = Harness.Start(server);
            MailItem mail = harness.Mail("Toaster");
            harness.Show(mail);

            // Finishing informs the server first. The pump waits for that call before the folder
            // is checked.
            harness.Find<Button>("finishMessageButton").PerformClick();
            Harness.Pump(() => server.Saw("finishMessage messageId=<complaint-1@kunde.example>"), "the finish call");

            // The mail ends up in a folder named "Erledigt" and is marked read.
            Assert.Equal("Erledigt", mail.Parent.Name);
            Assert.False(mail.UnRead);
        }

        [Fact]
        public void UserAction_AsksForItsInputAndShowsTheAnswer()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            // The value for ticketPriority is registered before the action starts, because the
            // action asks for it during the click.
            Harness.FillFields(new Dictionary<string, string> { { "ticketPriority", "hoch" } });
            harness.Action("Ticket anlegen").PerformClick();
            // The test waits both for the server to receive the priority and for the pane to
            // become visible again after the action.
            Harness.Pump(() => server.Saw("priority=hoch") && harness.Find<ComboBox>("classItems").Visible, "the user action");

            // The returned ticket id has the form TK- plus six upper-case hex digits, followed by
            // the priority in parentheses, e.g. "TK-0A1B2C (hoch)".
            Assert.Matches(@"^TK-[0-9A-F]{6} \(hoch\)$", harness.Field("ticketId").Text);
        }

        [Fact]
        public void SalutationForm_SendsSalutationAndLanguageAndShowsTheAnswer()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            // The callback handles only the SalutationForm. Returning false leaves any other
            // dialog untouched. Index 1 of the language list is sent as EN, as the server log
            // below shows.
            Harness.AnswerDialog(form =>
            {
                if (!(form is SalutationForm))
                    return false;
                form.Controls["salutationTextBox"].Text = "Lieber Max,";
                ((ComboBox)form.Controls["languageComboBox"]).SelectedIndex = 1;
                ((Button)form.Controls["confirm"]).PerformClick();
                return true;
            });
            harness.Action("Anrede und Sprache").PerformClick();
            // New proposals arrive asynchronously. The test waits until the selected proposal
            // carries the entered salutation.
            Harness.Pump(() => (harness.Find<ComboBox>("smartResponseItems").SelectedItem as SmartResponse)?.salutation == "Lieber Max,", "the new proposals");

            SmartResponse shown = (SmartResponse)harness.Find<ComboBox>("smartResponseItems").SelectedItem;
            Assert.True(server.Saw("language messageId=<order-1@kunde.example> language=EN salutation=Lieber Max,"));
            // The English text begins with the new salutation. Its {orderNumber} placeholder stays
            // unresolved in the stored proposal text.
            Assert.StartsWith("Lieber Max,<br><br>Your order {orderNumber}", shown.smartResponse);
        }

        [Fact]
        public void CopyMessageId_PutsTheIdOnTheClipboardAndTheUpdateLinkIsOffered()
        {
            var harness = Harness.Start(server);
            harness.Show(harness.Mail("Wo bleibt"));

            harness.Action("Nachrichten-ID kopieren").PerformClick();

            // The copied id is the full Internet Message-ID, angle brackets included.
            Assert.Equal("<order-1@kunde.example>", Clipboard.GetText());
            // Once the id is copied, the action for editing response proposals is offered.
            Assert.NotNull(harness.Action("Antwortvorschläge bearbeiten"));
        }

        [Fact]
        public void DeleteMail_TellsTheServer()
        {
            var harness = Harness.Start(server);

            // Deleting the mail in Outlook is enough. The add-in reports it to the server without
            // any pane interaction.
            harness.Mail("Frage").Delete();
            Harness.Pump(() => server.Saw("deleteSmartResponseProposal messageId=<hello-1@other.example>"), "the delete call");
        }

        [Fact]
        public void ComposeRibbon_LoadsProposalsForTheDraftAndInsertsTheChosenOne()
        {
            var harness = Harness.Start(server);
            // OpenReply opens a reply to the given mail, so the compose ribbon works on that
            // mail's Message-ID.
            harness.OpenReply("Rechnung fehlt");

            // The proposal menu XML is taken before inserting, to check the tag format in it.
            string menu = harness.Ribbon.getSmartResponseMenu(null);
            // A tag has the form topicId___proposalId. The ribbon splits it on the triple
            // underscore to request the proposal, and then reports its consumption.
            harness.Ribbon.useSmartResponse(new RibbonControl("idp-standard", "t-standard___p-standard"));
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<invoice-1@firma.example> proposal=p-standard"), "the consume call");

            Assert.True(server.Saw("draftSmartResponseProposals messageId=<invoice-1@firma.example>"));
            Assert.Contains("tag=\"t-standard___p-standard\"", menu);
            Assert.StartsWith("<html><body>Sehr geehrte Damen und Herren,<br><br>vielen Dank für Ihre Nachricht.", harness.Draft.HTMLBody);

            // A BCC set by the user beforehand must survive the next insertion.
            harness.Draft.BCC = "chef@quarinor.example";
            Harness.FillFields(new Dictionary<string, string> { { "invoiceNumber", "R-1" } });
            // This proposal needs invoiceNumber (filled above) and adds its own BCC address.
            harness.Ribbon.useSmartResponse(new RibbonControl("idp-invoice-copy", "t-invoice___p-invoice-copy"));
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<invoice-1@firma.example> proposal=p-invoice-copy"), "the second consume call");
            // The proposal's BCC is appended to the existing one with "; ", not put in its place.
            Assert.Equal("chef@quarinor.example; buchhaltung@example.com", harness.Draft.BCC);

            // A new mail without any original message, placed in Drafts and displayed. Proposals
            // are still requested for it, under an id containing "ribbon_" rather than a
            // Message-ID.
            var newMail = new MailItem { To = "erika@firma.example" };
            newMail.Move(harness.Inbox.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            newMail.Display();
            Harness.Pump(() => server.Saw("draftSmartResponseProposals messageId=ribbon_"), "the new mail's proposals");
        }

        [Fact]
        public void ComposeRibbon_ChangesTheProposalLanguage()
        {
            var harness = Harness.Start(server);
            harness.OpenReply("Rechnung fehlt");

            // Switching the language re-requests proposals with an empty salutation and only the
            // language field. The menu is disabled until they arrive.
            harness.Ribbon.changeLanguageEventContext(new RibbonControl("languageEN", "EN"));
            Harness.Pump(() => harness.Ribbon.getMenuIsEnabled(null), "the English proposals");

            Assert.True(server.Saw("language messageId=<invoice-1@firma.example> language=EN salutation= fields=[language]"));
            // The language is displayed under its German name.
            Assert.Equal("Englisch", harness.Ribbon.getLanguage(null));
            // The salutation is replaced by the English one from the new proposals.
            Assert.Equal("Dear Sir or Madam,", harness.Ribbon.getSalutation(null));
        }

        [Fact]
        public void ComposeRibbon_SalutationGoesOnTopAndALaterResponseBelowIt()
        {
            var harness = Harness.Start(server);
            harness.OpenReply("Rechnung fehlt");

            // The salutation is inserted first. The proposal inserted after it goes below it, and
            // both end up above the <hr>.
            harness.Ribbon.useSalutation(new RibbonControl("salutationButton"));
            harness.Ribbon.useSmartResponse(new RibbonControl("idp-standard", "t-standard___p-standard"));
            Harness.Pump(() => server.Saw("consumeSmartResponse emailId=<invoice-1@firma.example> proposal=p-standard"), "the consume call");

            // The full expected start of the body is the salutation, two breaks, the response
            // text, two breaks, the closing, and then <hr>.
            Assert.StartsWith("<html><body>Sehr geehrte Damen und Herren,<br><br>vielen Dank für Ihre Nachricht. Wir melden uns in Kürze.<br><br>Freundliche Grüße<hr>", harness.Draft.HTMLBody);
        }

        [Fact]
        public void ExplorerRibbon_TogglesThePanesAndSavesTheUiLanguage()
        {
            var harness = Harness.Start(server);

            // Toggles the smart-response pane on, then toggles the settings pane on and off again.
            harness.Ribbon.toggleButton1_Click(new RibbonControl("smartResponseButton"), true);
            harness.Ribbon.settingsButton_Click_1(new RibbonControl("settingsButton"), true);
            harness.Ribbon.settingsButton_Click_1(new RibbonControl("settingsButton"), false);
            // Registered before the UI-language change, which shows a message box that must be
            // closed.
            Harness.CloseMessageBox();
            harness.Ribbon.changeLanguageSettingEvent(new RibbonControl("languageSettingEN", "EN"));

            Assert.True(harness.Ribbon.smartResponseButtonEnabled(null));
            // After the settings pane was opened and closed again, its button reports false.
            Assert.False(harness.Ribbon.settingsButtonEnabled(null));
            Assert.Equal("Englisch", harness.Ribbon.getLanguageSetting(null));
            // The chosen UI language is persisted as an iso code inside the connection-parameters
            // JSON.
            Assert.Contains("\"language\":{\"iso\":\"EN\"", Properties.Settings.Default.lorlerixConnectionParameters);
        }
    }
}
