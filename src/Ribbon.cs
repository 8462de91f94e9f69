/*
 * Serves as the Office ribbon callback object for an Outlook add-in: it hands Office ribbon XML
 * from embedded resources and answers Office's label, icon, enabled-state and action callbacks.
 * For the open mail, loadSmartResponses fetches smart response proposals from a background service
 * into the shared smartResponseProposals field. getSmartResponseMenu turns those proposals into
 * dynamic menu XML whose buttons carry a "topicId___responseId" tag that useSmartResponse later
 * splits. useSmartResponse fetches the full response, asks the user for unresolved variables,
 * writes the text, CC, BCC and attachments into the mail, and reports the proposal as consumed.
 * The language handlers post a new language and replace the proposals. Every state change ends
 * with ribbon.Invalidate so Office re-reads the enabled flags and labels.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using QuariNor.entity;
using QuariNor.form;
using QuariNor.Properties;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Exception = System.Exception;

namespace QuariNor
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// Office supplies this in Ribbon_Load, so it is null until then; every Invalidate call
        /// checks for null first.
        /// </summary>
        private IRibbonUI ribbon;
        /// <summary>
        /// Reloaded from the settings persister for the current folder on each action, then passed
        /// to every background task that action starts.
        /// </summary>
        private LorlerixSetting lorlerixSetting;
        /// <summary>
        /// Proposals from the most recent fetch. The dynamic menu, the salutation and the language
        /// label all read from this object. Successful requests replace it whole rather than
        /// merging into it.
        /// </summary>
        private SmartResponseProposals smartResponseProposals = new SmartResponseProposals();
        /// <summary>
        /// Language code sent with fetch and language requests and attached to built messages as
        /// the "language" metadata field. It starts as "DE" and is changed only by the two language
        /// handlers.
        /// </summary>
        private string currentLanguageCode = "DE";
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private RibbonControlEventHandler salutationEventHandler;
        /// <summary>
        /// When true, useSmartResponse writes the response's smartResponseText variant no matter
        /// what the salutation flag says. Only loadSmartResponses, with resetHasChanged set, clears
        /// it.
        /// </summary>
        private bool hasChanged = false;

        /// <summary>
        /// Random id that buildEmailMessage turns into the fallback message id "ribbon_" +
        /// ribbonId; reset() swaps in a new GUID, so later messages get a different fallback id.
        /// </summary>
        private string ribbonId = Guid.NewGuid().ToString();
        /// <summary>
        /// Read by getMenuIsEnabled; Office picks up a change only after ribbon.Invalidate is
        /// called.
        /// </summary>
        private bool menuIsEnabled = true;
        /// <summary>
        /// Read by getReloadButtonIsEnabled; the fetch and language handlers clear it while a
        /// request runs and set it again in their finally blocks.
        /// </summary>
        private bool reloadButtonIsEnabled = true;

        public Ribbon()
        {
        }

        /// <summary>
        /// Office asks once per ribbon type. The main explorer window and the mail compose window
        /// each get their own embedded XML. Any other ribbon ID gets an empty string, which means
        /// no custom UI there.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    return GetResourceText("QuariNor.Ribbon.xml");
                case "Microsoft.Outlook.Mail.Compose":
                    return GetResourceText("QuariNor.Ribbon1.xml");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gives later buildEmailMessage calls a new fallback message id; it has no effect on
        /// proposals already loaded.
        /// </summary>
        public void reset() {
            this.ribbonId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Relies on task pane order: index 0 in CustomTaskPanes is treated as the smart response
        /// pane. Presses from any other control ID are ignored.
        /// </summary>
        public void toggleButton1_Click(IRibbonControl control, bool isPressed)
        {
            if (control.Id == "smartResponseButton")
            {
                Globals.LorlerixOutlookAddon.CustomTaskPanes[0].Visible = isPressed;
            }
        }

        /// <summary>
        /// Same pattern as the smart response toggle, except that it uses task pane index 1.
        /// </summary>
        public void settingsButton_Click_1(IRibbonControl control, bool isPressed)
        {
            if (control.Id == "settingsButton")
            {
                Globals.LorlerixOutlookAddon.CustomTaskPanes[1].Visible = isPressed;
            }
        }

        /// <summary>
        /// Button action for one menu entry. Since this is async void, Office cannot see failures,
        /// so every exception, including one from an await, ends in the catch below and is only
        /// logged. The whole flow runs only when an open mail and a current folder both exist.
        /// </summary>
        public async void useSmartResponse(IRibbonControl control)
        {
            try
            {
                // The tag is built by getTopicXml as topic.id + "___" + response.id. A tag that
                // does not split into exactly two parts makes the method do nothing.
                var tagParts = control.Tag.Split(new string[] { "___" }, StringSplitOptions.None);
                if (tagParts.Length == 2)
                {
                    // The using statements release the COM wrappers in reverse order when the
                    // block ends. That includes the wrapper from mailItem(), which this method
                    // owns.
                    using (var explorerResource = new DisposableCom<Microsoft.Office.Interop.Outlook.Explorer>(
                        Globals.LorlerixOutlookAddon.Application.ActiveExplorer(), "ActiveExplorer"))
                    using (var folderResource = new DisposableCom<MAPIFolder>(explorerResource.resource.CurrentFolder, "MAPI-Folder"))
                    using (var mailItemResource = mailItem())
                    {
                        if (mailItemResource.resource != null && folderResource.resource != null)
                        {
                            var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;
                            // Settings are loaded per folder, so the endpoint and credentials can
                            // differ between mailboxes.
                            lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(folderResource.resource);

                            // The translation follows the language stored in the add-in settings,
                            // not currentLanguageCode, and is used only by the field input form.
                            Translation translation = new Translation(lorlerixSettingsPersister.lorlerixSettings.language);

                            var outlookTheme = new OutlookTheme();

                            var topicTreeId = tagParts[0];
                            var smartResponseId = tagParts[1];

                            var receivingAddress = "";
                            // The first recipient of the mail is sent as the receiving address. An
                            // empty string is sent when there are no recipients.
                            var recipientList = EmailMessage.getRecipients(mailItemResource.resource.Recipients);
                            if (recipientList.Count > 0) {
                                receivingAddress = recipientList.FirstOrDefault();
                            }
                            
                            var fetchSmartResponseProposalCommand = new FetchSmartResponseProposalCommand(
                                topicTreeId,
                                smartResponseId,
                                receivingAddress,
                                currentLanguageCode
                            );

                            // Installing the WinForms context makes the await continuations below
                            // resume on this thread. The modal form and the mail item's COM
                            // properties are then used from the thread that started the call.
                            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                            // Only the first classified response is used. An empty result throws
                            // here, the outer catch logs it, and the mail stays untouched.
                            var smartResponse = (await new FetchSmartResponseBackgroundTask(
                                lorlerixSetting,
                                Globals.LorlerixOutlookAddon.httpClient
                                ).RunAsync(fetchSmartResponseProposalCommand))
                                .classificationSmartResponses()[0];

                            String smartResponseText = smartResponse.smartResponse.Trim();
                            String smartResponseTextSalutation = smartResponse.smartResponseText.Trim();

                            // Variables are looked up in the main text only, but any values the
                            // user enters are later applied to both text variants.
                            var unresolvedVariables = SmartResponse.unresolvedVariables(smartResponseText);

                            var availableFields = smartResponseProposals.availableSmartResponses
                                .searchAvailableFields(topicTreeId);

                            var continueMail = true;

                            // Each unresolved variable becomes one input field. It uses the
                            // topic's field definition when one exists, otherwise a default field.
                            // Example: unresolved {A, B} with only A defined for the topic gives
                            // A's definition plus AvailableField.defaultField("B").
                            if (unresolvedVariables.Count > 0)
                            {
                                var unresolvedAvailableFields = availableFields
                                    .Where(field => unresolvedVariables.Contains(field.fieldNameId));

                                var unresolvedDefaultFields = unresolvedVariables
                                    .Where(
                                        unresolvedVariable => !unresolvedAvailableFields.Select(field => field.fieldNameId)
                                            .Contains(unresolvedVariable)
                                    )
                                    .Select(fieldName => AvailableField.defaultField(fieldName));

                                var fieldInputForm = new FieldInputForm(
                                    unresolvedAvailableFields
                                        .Union(unresolvedDefaultFields)
                                        .ToList(),
                                    smartResponseProposals.metadata, translation, outlookTheme
                                );

                                // Cancelling the dialog sets continueMail to false. Nothing is
                                // written and the proposal is not reported as consumed.
                                var dialogResult = fieldInputForm.ShowDialog();
                                if (dialogResult == DialogResult.OK)
                                {
                                    var newMetadataFields = fieldInputForm.getNewMetadataFields();
                                    smartResponseText = SmartResponse.enrichSmartResponseText(smartResponseText,
                                        newMetadataFields);
                                    smartResponseTextSalutation = SmartResponse.enrichSmartResponseText(
                                        smartResponseTextSalutation,
                                        newMetadataFields);
                                }
                                else
                                {
                                    continueMail = false;
                                }
                            }

                            if (continueMail)
                            {
                                // With hasChanged set, or when the response's salutation is
                                // inactive, the smartResponseText variant is written; otherwise
                                // the smartResponse variant is written.
                                if (hasChanged || !smartResponse.salutationIsActive())
                                {
                                    writeSmartResponseToBody(smartResponseTextSalutation, true);
                                }
                                else
                                {
                                    writeSmartResponseToBody(smartResponseText, true);
                                }

                                // The service's CC and BCC values are appended to whatever the
                                // mail already holds rather than replacing it, separated by "; ".
                                mailItemResource.resource.CC = string.Join("; ", new[] { mailItemResource.resource.CC, smartResponse.ccRecipient }
                                    .Where(recipients => !string.IsNullOrEmpty(recipients)));
                                // Same merge as CC. Example: existing "a@x" plus service "b@y"
                                // gives "a@x; b@y". If both are empty or null, the result is "".
                                mailItemResource.resource.BCC = string.Join("; ", new[] { mailItemResource.resource.BCC, smartResponse.bccRecipient }
                                    .Where(recipients => !string.IsNullOrEmpty(recipients)));

                                // Built after the body and recipients are set. Its messageId
                                // becomes the emailId in the consume command further down.
                                var emailMessage = buildEmailMessage(mailItemResource.resource);

                                // Each attachment is decoded into a file in a "lorlerix" folder
                                // under the user's temp path, then added to the mail by file path.
                                if (smartResponse.attachments != null && smartResponse.attachments.Length > 0)
                                {
                                    // Temporären Ordner für gespeicherte Dateien erstellen
                                    string tempFolderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lorlerix");
                                    if (!System.IO.Directory.Exists(tempFolderPath))
                                    {
                                        System.IO.Directory.CreateDirectory(tempFolderPath);
                                    }

                                    using (var mailAttachments = new DisposableCom<Microsoft.Office.Interop.Outlook.Attachments>(
                                        mailItemResource.resource.Attachments,
                                        "attachments"))
                                    {
                                        foreach (Attachment attachment in smartResponse.attachments)
                                        {
                                            // Datei im temporären Ordner speichern
                                            string fileName = System.IO.Path.GetFileName(attachment.filename);
                                            string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(tempFolderPath, fileName));
                                            // Entries with an empty file name, such as one ending
                                            // in a separator, or a path that leaves the temp
                                            // folder are logged and skipped. The remaining
                                            // attachments are still processed.
                                            if (string.IsNullOrEmpty(fileName)
                                                || !string.Equals(
                                                    System.IO.Path.GetDirectoryName(filePath),
                                                    System.IO.Path.GetFullPath(tempFolderPath).TrimEnd(System.IO.Path.DirectorySeparatorChar),
                                                    StringComparison.OrdinalIgnoreCase))
                                            {
                                                LOGGER.Error("Invalid attachment file name: " + attachment.filename);
                                                continue;
                                            }
                                            // Malformed base64 throws here. The outer catch then
                                            // ends the whole action, so later attachments and the
                                            // consume call are skipped. WriteAllBytes overwrites
                                            // any earlier file with the same name.
                                            byte[] fileData = Convert.FromBase64String(attachment.base64String);
                                            System.IO.File.WriteAllBytes(filePath, fileData);

                                            // COM-Objekt entsorgen
                                            using (var newAttachment = new DisposableCom<Microsoft.Office.Interop.Outlook.Attachment>(
                                                mailAttachments.resource.Add(filePath),
                                                "attachment"))
                                            {
                                            }
                                        }
                                    }
                                }

                                // Tells the service which proposal was used for which message.
                                // This happens only after the body, recipients and attachments are
                                // in place.
                                var command = new ConsumeSmartResponseProposalCommand();
                                command.emailId = emailMessage.messageId;
                                command.smartResponseProposalId = smartResponseId;

                                await new ConsumeSmartResponseProposalBackgroundTask(
                                    lorlerixSetting,
                                    Globals.LorlerixOutlookAddon.httpClient
                                ).RunAsync(command);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Could not use smart response", e);
            }
        }

        /// <summary>
        /// Each icon callback returns a fixed bitmap from the resources and ignores the control.
        /// </summary>
        public Bitmap smartResponseIcon(IRibbonControl control)
        {
            return Resources.smartResponseIcon;
        }

        public Bitmap languageIcon(IRibbonControl control)
        {
            return Resources.languageIcon;
        }

        public Bitmap settingsIcon(IRibbonControl control)
        {
            return Resources.settingsIcon;
        }

        public Bitmap standardIcon(IRibbonControl control)
        {
            return Resources.standardIcon;
        }

        public Bitmap smartResponsesIcon(IRibbonControl control)
        {
            return Resources.smartResponsesIcon;
        }

        public Bitmap salutationIcon(IRibbonControl control)
        {
            return Resources.salutationIcon;
        }

        public Bitmap refreshIcon(IRibbonControl control)
        {
            return Resources.refreshIcon;
        }

        /// <summary>
        /// Enabled state of the smart response toggle; the add-in object decides it.
        /// </summary>
        public bool smartResponseButtonEnabled(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.isSmartResponseControlVisible();
        }

        public bool settingsButtonEnabled(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.isSettingControlVisible();
        }

        public bool getMenuIsEnabled(IRibbonControl control)
        {
            return this.menuIsEnabled;
        }

        public bool getReloadButtonIsEnabled(IRibbonControl control)
        {
            return this.reloadButtonIsEnabled;
        }

        /// <summary>
        /// Menu action that takes the language code from the control's Tag. The code is stored
        /// before the try block, so it stays changed even if the request fails. The menu and reload
        /// button are disabled, with an Invalidate, for the length of the request, and the finally
        /// block enables them again.
        /// </summary>
        public async void changeLanguageEventContext(IRibbonControl control)
        {
            this.currentLanguageCode = control.Tag;
            try
            {
                menuIsEnabled = false;
                reloadButtonIsEnabled = false;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
                using (
                    var explorerResource = new DisposableCom<Microsoft.Office.Interop.Outlook.Explorer>(
                        Globals.LorlerixOutlookAddon.Application.ActiveExplorer(), "ActiveExplorer"
                    )
                )
                using (
                    var folderResource = new DisposableCom<MAPIFolder>(
                        explorerResource.resource.CurrentFolder, "MAPI-Folder"
                    )
                )
                using (var mailItemResource = mailItem())
                {
                    if (mailItemResource.resource != null && folderResource.resource != null)
                    {
                        var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;

                        lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(folderResource.resource);

                        // Setting the language on the current proposals first means getLanguage
                        // already shows the new language, even if the request below fails.
                        this.smartResponseProposals.language = this.currentLanguageCode;

                        var languageCommand = new PostLanguageCommand();
                        languageCommand.message = buildEmailMessage(mailItemResource.resource);
                        languageCommand.language = this.currentLanguageCode;

                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                        var response = await new PostLanguageBackgroundTask(
                            lorlerixSetting,
                            Globals.LorlerixOutlookAddon.httpClient
                        ).RunAsync(languageCommand);

                        // The service answers with a new proposal set for the chosen language. It
                        // replaces the old set whole, including the menu.
                        this.smartResponseProposals = response;
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Exception in updating language, ", e);
            }
            finally
            {
                menuIsEnabled = true;
                reloadButtonIsEnabled = true;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
            }
        }

        /// <summary>
        /// Metadata field that buildEmailMessage adds to every outgoing message, carrying
        /// currentLanguageCode at the time of the call.
        /// </summary>
        protected MetadataField languageMetadataField()
        {
            return new MetadataField(
                "language",
                currentLanguageCode
            );
        }

        /// <summary>
        /// Does the same as changeLanguageEventContext, but takes the code from the languageCode
        /// argument of a selection callback; selectedIndex is not used.
        /// </summary>
        public async void changeLanguageEvent(IRibbonControl control, string languageCode, int selectedIndex)
        {
            this.currentLanguageCode = languageCode;
            try
            {
                menuIsEnabled = false;
                reloadButtonIsEnabled = false;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
                using (
                    var explorerResource = new DisposableCom<Microsoft.Office.Interop.Outlook.Explorer>(
                        Globals.LorlerixOutlookAddon.Application.ActiveExplorer(), "ActiveExplorer"
                    )
                )
                using (
                    var folderResource = new DisposableCom<MAPIFolder>(
                        explorerResource.resource.CurrentFolder, "MAPI-Folder"
                    )
                )
                using (var mailItemResource = mailItem())
                {
                    if (mailItemResource.resource != null && folderResource.resource != null)
                    {
                        var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;

                        lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(folderResource.resource);

                        this.smartResponseProposals.language = languageCode;

                        var languageCommand = new PostLanguageCommand();
                        languageCommand.message = buildEmailMessage(mailItemResource.resource);
                        languageCommand.language = languageCode;

                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                        var response = await new PostLanguageBackgroundTask(
                            lorlerixSetting,
                            Globals.LorlerixOutlookAddon.httpClient
                        ).RunAsync(languageCommand);

                        this.smartResponseProposals = response;
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Exception in updating language, ", e);
            }
            finally
            {
                menuIsEnabled = true;
                reloadButtonIsEnabled = true;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
            }
        }

        /// <summary>
        /// Chooses the mail to work on. A mail open in its own inspector window comes first (null
        /// if that item is not a MailItem). Otherwise the explorer's ActiveInlineResponse is read
        /// by late-bound reflection, giving the reading-pane reply or null. The caller owns the
        /// returned wrapper and must dispose it.
        /// </summary>
        private DisposableCom<MailItem> mailItem()
        {
            using (
                var inspector = new DisposableCom<Inspector>(
                    Globals.LorlerixOutlookAddon.Application.ActiveInspector(), "Inspector"
                )
            )
            {
                return inspector.resource != null
                    ? new DisposableCom<MailItem>(inspector.resource.CurrentItem as MailItem, "MailItem")
                    : new DisposableCom<MailItem>(
                        Globals.LorlerixOutlookAddon.Application.ActiveExplorer().GetType()
                            .InvokeMember(
                                "ActiveInlineResponse",
                                BindingFlags.Public
                                | BindingFlags.Instance
                                | BindingFlags.GetProperty,
                                null,
                                Globals.LorlerixOutlookAddon.Application.ActiveExplorer(),
                                null
                            ) as MailItem,
                        "MailItem"
                    );
            }
        }

        /// <summary>
        /// Reload button: keeps hasChanged and the current proposals until the new ones arrive, and
        /// shows the "not configured" notice when settings are missing.
        /// </summary>
        public async void reload(IRibbonControl control)
        {
            this.loadSmartResponses(false, true, null);
        }

        /// <summary>
        /// Fetches proposals for a draft of the given mail; passing null makes it resolve the mail
        /// itself. It takes ownership of mailItemResource and disposes it. The menu is enabled
        /// again only after a successful fetch. If no explorer, folder or mail is found, or an
        /// exception occurs, the menu stays disabled, while the finally block always re-enables
        /// reload.
        /// </summary>
        public async void loadSmartResponses(bool resetHasChanged, bool showMessage, DisposableCom<MailItem> mailItemResource)
        {
            try
            {
                // resetHasChanged also clears the proposals up front, so the menu shows nothing
                // from a previous mail while the fetch runs.
                if (resetHasChanged)
                {
                    this.hasChanged = false;
                    this.smartResponseProposals = new SmartResponseProposals();
                }
                reloadButtonIsEnabled = false;
                menuIsEnabled = false;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }

                using (
                    var explorerResource = new DisposableCom<Microsoft.Office.Interop.Outlook.Explorer>(
                        Globals.LorlerixOutlookAddon.Application.ActiveExplorer(),
                        "ActiveExplorer"
                    )
                )
                if (explorerResource.resource != null)
                {
                    using (
                        var folderResource = new DisposableCom<MAPIFolder>(
                            explorerResource.resource.CurrentFolder,
                            "MAPI-Folder"
                        )
                    )
                    if (folderResource.resource != null)
                    {
                        if (mailItemResource == null) {
                            mailItemResource = this.mailItem();
                        }
                        using (mailItemResource)
                        {
                            if (mailItemResource.resource != null)
                            {
                                var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;
                                lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(folderResource.resource);

                                // Settings must exist and report themselves as defined. Otherwise
                                // the proposals are cleared and the menu stays off.
                                if (lorlerixSetting != null && lorlerixSetting.isDefined())
                                {
                                    var emailMessage = this.buildEmailMessage(mailItemResource.resource);

                                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

                                    var response = await new FetchSmartResponseBackgroundTask(
                                        this.lorlerixSetting,
                                        Globals.LorlerixOutlookAddon.httpClient
                                    ).RunAsyncDraft(emailMessage);

                                    this.smartResponseProposals = response;

                                    menuIsEnabled = true;
                                }
                                else
                                {
                                    this.smartResponseProposals = new SmartResponseProposals();
                                    menuIsEnabled = false;
                                    // A modal notice, in German, shown only when the caller asks
                                    // for it.
                                    if (showMessage) {
                                        System.Windows.Forms.MessageBox.Show("Lorlerix ist nicht für das aktuelle Postfach konfiguriert");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Exception fetching smart responses, ", e);
            }
            finally
            {
                mailItemResource?.Dispose();
                reloadButtonIsEnabled = true;
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
            }
        }

        /// <summary>
        /// Builds the request message: the first recipient goes to EmailMessage.fromSender, and the
        /// language metadata field is added. The id is "ribbon_" + ribbonId, unless the mail has a
        /// non-empty in-reply-to value, which then becomes the id.
        /// </summary>
        private EmailMessage buildEmailMessage(MailItem mailItem)
        {
            var recipients = "";
            var recipientList = EmailMessage.getRecipients(
                mailItem.Recipients);
            if (recipientList.Count > 0) {
                recipients = recipientList.First();
            }
            var emailMessage = EmailMessage.fromSender(recipients);
            emailMessage.messageId = "ribbon_" + this.ribbonId;
            emailMessage.metadataFields.Add(
                this.languageMetadataField()
            );
            // MAPI property schema name. As the constant's name says, it reads the message's
            // in-reply-to ID as a string property.
            const string inReplyToUrl =
                "http://schemas.microsoft.com/mapi/proptag/0x1042001F";
            string inReplyToMessageId = EmailMessage.getOptionalProperty(
                mailItem, inReplyToUrl
            );
            if (inReplyToMessageId != null && !inReplyToMessageId.Equals(""))
            {
                emailMessage.messageId = inReplyToMessageId;
            }

            return emailMessage;
        }

        /// <summary>
        /// Label for the language of the loaded proposals, built from their ISO code with the
        /// add-in's translation.
        /// </summary>
        public string getLanguage(IRibbonControl control)
        {
            return Language.fromIso(
                this.smartResponseProposals.language,
                Globals.LorlerixOutlookAddon.translation
            )
                .ToString();
        }

        /// <summary>
        /// Label for the language stored in the add-in settings. Any exception, for example
        /// settings that are not loaded yet, falls back to the German label.
        /// </summary>
        public string getLanguageSetting(IRibbonControl control)
        {
            try
            {
                var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;
                return
                    Globals.LorlerixOutlookAddon.translation.get(
                        lorlerixSettingsPersister.lorlerixSettings.language.language
                    );
            }
            catch (System.Exception)
            {
                return Language.GERMAN(Globals.LorlerixOutlookAddon.translation).ToString();
            }
        }

        public string getSmartResponseLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.smartResponseMainRibbon);
        }

        public string getSettingsLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.settingsMainRibbon);
        }

        public string getSmartResponseMenuLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rSmartResponseMenu);
        }

        public string getReloadLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rReload);
        }

        public string getLanguageLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rLanguage);
        }

        public string getFrenchLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rFrench);
        }

        public string getEnglishLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rEnglish);
        }

        public string getGermanLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rGerman);
        }

        public string getItalianLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rItalian);
        }

        public string getUnknownLabel(IRibbonControl control)
        {
            return Globals.LorlerixOutlookAddon.translation.get(Translation.rUnknown);
        }

        /// <summary>
        /// Only two settings languages exist: a tag equal to the English ISO code selects English,
        /// and any other tag selects German. After saving, the ribbon is invalidated. Then a
        /// success message or, after logging, an error message is shown. In the error case the
        /// finally block still invalidates before the return.
        /// </summary>
        public void changeLanguageSettingEvent(IRibbonControl control)
        {
            try
            {
                var lorlerixSettingsPersister = Globals.LorlerixOutlookAddon.lorlerixSettingsPersister;

                if (control.Tag.Equals(
                    Language.ENGLISH(Globals.LorlerixOutlookAddon.translation).iso)
                )
                {
                    lorlerixSettingsPersister.lorlerixSettings.language =
                        Language.ENGLISH(Globals.LorlerixOutlookAddon.translation);
                }
                else
                {
                    lorlerixSettingsPersister.lorlerixSettings.language =
                        Language.GERMAN(Globals.LorlerixOutlookAddon.translation);
                }

                lorlerixSettingsPersister.saveLorlerixSettings();
            }
            catch (System.Exception e)
            {
                LOGGER.Error("Could not change language", e);
                MessageBox.Show(Globals.LorlerixOutlookAddon.translation.get(Translation.rLanguageChangedError));
                return;
            }
            finally
            {
                if (ribbon != null)
                {
                    ribbon.Invalidate();
                }
            }

            MessageBox.Show(Globals.LorlerixOutlookAddon.translation.get(Translation.rLanguageChanged));
        }

        /// <summary>
        /// Uses the salutation of the first proposal, or a fixed German default when there are
        /// none, and appends two HTML line breaks.
        /// </summary>
        private string getSalutationHtml()
        {
            var salutation = "Sehr geehrte Damen und Herren,";
            if (smartResponseProposals.smartResponseProposals.Count > 0)
            {
                salutation = smartResponseProposals.smartResponseProposals[0].salutation;
            }

            salutation += "<br><br>";

            return salutation;
        }

        /// <summary>
        /// Strips every HTML tag to produce the plain label text. Example:
        /// "Hello,&lt;br&gt;&lt;br&gt;" becomes "Hello,".
        /// </summary>
        public string getSalutation(IRibbonControl control)
        {
            return Regex.Replace(getSalutationHtml(), "<[^>]*>", "");
        }

        /// <summary>
        /// Writes the HTML salutation into the body. It passes false as the second argument, where
        /// useSmartResponse passes true.
        /// </summary>
        public void useSalutation(IRibbonControl control)
        {
            writeSmartResponseToBody(getSalutationHtml(), false);
        }

        /// <summary>
        /// Callback for the dynamic menu. It returns one menu element in the 2009/07 customUI
        /// namespace, built by joining the XML of every topic from flattenTopics, and logs the full
        /// XML at debug level.
        /// </summary>
        public string getSmartResponseMenu(IRibbonControl control)
        {
            string xml = @"<menu xmlns=""http://schemas.microsoft.com/office/2009/07/customui"">";
            foreach (TopicTreeNode topic in smartResponseProposals.availableSmartResponses.flattenTopics())
            {
                xml += getTopicXml(topic);
            }

            xml += @"</menu>";
            if (LOGGER.IsDebugEnabled)
            {
                LOGGER.Debug("XML-Menu: " + xml);
            }

            return xml;
        }

        /// <summary>
        /// Renders only the topic's own responses and does not recurse into its children; the
        /// children count only decides the shape. No responses and no children gives "". Exactly
        /// one response and no children gives a single button labelled with the topic. Any other
        /// case gives a submenu labelled with the topic, holding one button per response. Each
        /// button's tag is what useSmartResponse splits.
        /// </summary>
        protected string getTopicXml(TopicTreeNode topic)
        {
            var topicXml = "";
            if (topic.smartResponses.Length != 0 || topic.children.Length != 0)
            {
                if (topic.smartResponses.Length == 1 && topic.children.Length == 0)
                {
                    TopicTreeNodeSmartResponse response = topic.smartResponses[0];
                    // The fallback label for the single-button case is a fixed German literal. The
                    // submenu and its buttons use the translated rNoLabel text instead.
                    var label = "Ohne Bezeichnung";
                    if (topic.label.Length > 0)
                    {
                        label = topic.label;
                    }

                    // Labels are placed unescaped inside XML attributes, so characters that could
                    // break the markup are replaced or dropped. Example: A & "B" <x> becomes A + B
                    // SMALLERxGREATER.
                    label = label
                        .Replace("&", "+")
                        .Replace("/", "+")
                        .Replace("\"", "")
                        .Replace("'", "")
                        .Replace("<", "SMALLER")
                        .Replace(">", "GREATER");

                    topicXml += @"<button 
                                id=""id" + response.id + @""" 
                                label=""" + label + @"""
                                tag=""" + topic.id + "___" + response.id + @"""
                                onAction=""useSmartResponse""
                              />";
                }
                else
                {
                    // Labels for both the submenu and its buttons are cleaned with the same
                    // replacement chain as the single-button label.
                    var menuLabel = Globals.LorlerixOutlookAddon.translation.get(Translation.rNoLabel);
                    if (topic.label.Length > 0)
                    {
                        menuLabel = topic.label;
                    }

                    menuLabel = menuLabel
                        .Replace("&", "+")
                        .Replace("/", "+")
                        .Replace("\"", "")
                        .Replace("'", "")
                        .Replace("<", "SMALLER")
                        .Replace(">", "GREATER");

                    topicXml += @"<menu 
                                id=""id" + topic.id + @""" 
                                label=""" + menuLabel + @"""
                              >";
                    foreach (TopicTreeNodeSmartResponse response in topic.smartResponses)
                    {
                        var buttonLabel = Globals.LorlerixOutlookAddon.translation.get(Translation.rNoLabel);
                        if (response.label.Length > 0)
                        {
                            buttonLabel = response.label;
                        }

                        buttonLabel = buttonLabel
                            .Replace("&", "+")
                            .Replace("/", "+")
                            .Replace("\"", "")
                            .Replace("'", "")
                            .Replace("<", "SMALLER")
                            .Replace(">", "GREATER");

                        // Button ids are "id" + response.id. The tag keeps the parent topic id so
                        // useSmartResponse can look up field definitions for that topic.
                        topicXml += @"<button 
                        id=""id" + response.id + @""" 
                        label=""" + buttonLabel + @"""
                        tag=""" + topic.id + "___" + response.id + @"""
                        onAction=""useSmartResponse""
                        />";
                    }

                    topicXml += @"</menu>";
                }
            }

            return topicXml;
        }

        /// <summary>
        /// Office calls this once when the ribbon loads. Storing the handle is what allows the
        /// Invalidate calls elsewhere.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            ribbon = ribbonUI;
        }

        // Return Resource text.
        private static string GetResourceText(string resourceName)
        {
            // Compares manifest resource names without regard to case and returns the first match
            // read as text. If no name matches, it returns null.
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();
            for (var i = 0; i < resourceNames.Length; i++)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(assembly.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }

            return null;
        }
    }
}
