/*
 * Runs a WinForms side panel inside Outlook for the single selected mail: it loads the folder's
 * LorlerixSetting, fetches proposals through background tasks and lets the user answer,
 * reclassify, route, finish or run actions on the message. selectionChange passes each fetched
 * result to updateSmartResponseProposals, which rebuilds the class list, the preview text, the
 * metadata field controls and the action buttons, then calls adjustPositions and adjustWidth. The
 * dynamic controls live in shared lists that metadataFields reads back whenever a later request is
 * sent. Outlook COM objects are wrapped in DisposableCom inside using blocks, and most failures
 * end in exceptionHandling, which shows them in exceptionLabel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using QuariNor.entity;
using QuariNor.form;
using Microsoft.Office.Interop.Outlook;
using Clipboard = System.Windows.Forms.Clipboard;
using Microsoft.VisualBasic;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Control = System.Windows.Forms.Control;
using Exception = System.Exception;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using MessageBox = System.Windows.Forms.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace QuariNor
{
    public partial class SmartResponseControl : UserControl
    {
        static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Outlook Application object; used to enumerate the session's stores, to start
        /// AdvancedSearch and to get the MAPI namespace for SendAndReceive.
        /// </summary>
        Application application;
        /// <summary>
        /// Explorer that supplies the selection, the current folder, the window height and the
        /// ribbon height used by the layout code.
        /// </summary>
        private Explorer activeExplorer;
        private LorlerixSettingsPersister lorlerixSettingsPersister;
        private Translation translation;
        private SmartResponseProposals smartResponseProposals;
        private System.Net.Http.HttpClient httpClient;
        /// <summary>
        /// Display names of all session stores, filled by getAllStoreNames. generateClassItems
        /// appends them to the class list when routing is active, and moveMessage(string, MailItem)
        /// compares a chosen label against store display names.
        /// </summary>
        private List<string> outlookStoreNames;
        
        /// <summary>
        /// Proposal currently shown in the preview. updateSmartResponse sets it and each refresh
        /// resets it to null; while it stays null the create button is disabled, and
        /// consumeSmartResponse_Click answers with whatever it holds.
        /// </summary>
        private SmartResponse selectedSmartResponse = null;
        /// <summary>
        /// EntryID of the message whose proposals were last requested; selectionChange skips the
        /// fetch when the selected item has this same EntryID. updateSmartResponseProposals
        /// overwrites it with "unset", so reselecting that message fetches again.
        /// </summary>
        private string currentMailItem = null;
        /// <summary>
        /// Address text used for the last sender search started in updateSmartResponseProposals.
        /// </summary>
        private string currentSearchFilter = null;

        /// <summary>
        /// Every dynamically created field label, value label, text box and combo box, plus
        /// "--Space--" spacer labels. The spacers are never added to the control's Controls
        /// collection; adjustPositions only reads their text to leave a half-row gap.
        /// </summary>
        private List<Control> fieldControls = new List<Control>();
        private List<Button> userActionButtons = new List<Button>();
        /// <summary>
        /// Editable, non-mandatory field boxes; each Tag holds the field id under which
        /// metadataFields sends the box's text.
        /// </summary>
        private List<TextBox> fieldTextBoxesNonMandatory = new List<TextBox>();
        /// <summary>
        /// Mandatory field boxes; an empty one is painted red and blocks both answering and running
        /// a user action.
        /// </summary>
        private List<TextBox> fieldTextBoxesMandatory = new List<TextBox>();
        /// <summary>
        /// StringArray combo boxes; each Tag is the field id plus "_selected", so the chosen value
        /// is sent under that id.
        /// </summary>
        private List<ComboBox> fieldComboBoxes = new List<ComboBox>();
        private MenuStrip userActionsMenu;
        private Label classItemsLabel;
        private Label smartResponseLabel;
        private ColoredComboBox smartResponseItems;
        private ColoredComboBox classItems;
        private OutlookTheme outlookTheme;
        private string style;
        /// <summary>
        /// Set while classItems is cleared and refilled so goldStandardClassification_Click ignores
        /// the selection changes this causes instead of sending a classification command.
        /// </summary>
        private bool isGoldStandardPaused = false;
        /// <summary>
        /// Remembers the current SelectedIndexChanged lambda of smartResponseItems so the next
        /// refresh can detach it before attaching a new one; without this each refresh would stack
        /// another handler.
        /// </summary>
        private EventHandler smartResponseItemsChanged;
        /// <summary>
        /// A single ToolTip instance reused for the internal note, so showing a new note replaces
        /// the previous tip text.
        /// </summary>
        private ToolTip internalNoteToolTip = new ToolTip();

        /// <summary>
        /// Appends the display name of each store in the Outlook session to outlookStoreNames. A
        /// COM failure is logged and leaves the list with whatever names were added before the
        /// failure.
        /// </summary>
        private void getAllStoreNames()
        {
            try
            {
                
                using (var storesCom = new DisposableCom<Stores>(application.Session.Stores, "stores"))
                {
                    // Stores are enumerated as plain objects; each one is cast and wrapped
                    // separately so its wrapper is disposed at the end of that iteration.
                    foreach (var storeCom in storesCom.resource)
                    {
                        using (var store = new DisposableCom<Store>((Store)storeCom, "store"))
                        {
                            outlookStoreNames.Add(store.resource.DisplayName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Could not obtain stores", e);
            }
        }
        /// <summary>
        /// For each primary Exchange mailbox whose stored LorlerixSetting is defined and has
        /// category sync switched on, starts a SyncCategoryTagsBackgroundTask; any exception is
        /// only logged.
        /// </summary>
        private void syncCategories()
        {
            try
            {
                using (var storesCom = new DisposableCom<Stores>(application.Session.Stores, "stores"))
                {
                    foreach (Store storeCom in storesCom.resource)
                    {
                        using (var store = new DisposableCom<Store>(storeCom, "store"))
                        {
                            if (store.resource.ExchangeStoreType.Equals(OlExchangeStoreType.olPrimaryExchangeMailbox))
                            {
                                // Settings here are looked up by the store's display name, whereas
                                // the other methods look them up by folder.
                                var lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(storeCom.DisplayName);
                                if (lorlerixSetting.isDefined() && lorlerixSetting.syncCategoriesIsActivated)
                                {
                                    SyncCategoryTagsBackgroundTask backgroundTask = new SyncCategoryTagsBackgroundTask(lorlerixSetting, httpClient, storeCom);
                                    // RunAsync is not awaited, so the loop starts one task per
                                    // qualifying store and goes on without waiting for any of
                                    // them.
                                    backgroundTask.RunAsync();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Error syncing categories: " + e);
            }
        }
        /// <summary>
        /// Right margin subtracted from the control width when sizing controls. Example: a font
        /// height of 96 gives scale 1 and margin 25; with a vertical scroll bar showing the margin
        /// becomes 45, so a 253-pixel-wide panel gives controls of width 208.
        /// </summary>
        private int distance()
        {
            double scale = this.CurrentAutoScaleDimensions.Height / 96f;
            int margin = (int) (25 * scale);
            if (this.VScroll)
            {
                // The extra 20 pixels are added unscaled, after the scaled base margin.
                margin += 20;
            }

            return margin;
        }

        /// <summary>
        /// Gives every fixed control, every dynamic field control and every user action button the
        /// same width, the panel width minus distance(), so all rows line up.
        /// </summary>
        private void adjustWidth(object sender, EventArgs e)
        {
            int margin = distance();

            srpWebBrowser.Width = this.Width - margin;
            smartResponseItems.Width = this.Width - margin;
            classItems.Width = this.Width - margin;
            internalNote.Width = this.Width - margin;
            internalNoteLabel.Width = this.Width - margin;
            classItemsLabel.Width = this.Width - margin;
            exceptionLabel.Width = this.Width - margin;
            srpLabel.Width = Width - margin;
            createSmartResponseButton.Width = this.Width - margin;
            respondWithSalutation.Width = this.Width - margin;
            routingButton.Width = this.Width - margin;
            finishMessageButton.Width = this.Width - margin;

            foreach (Control control in this.fieldControls)
            {
                control.Width = this.Width - margin;
            }

            foreach (Button button in this.userActionButtons)
            {
                button.Width = this.Width - margin;
            }
        }

        /// <summary>
        /// Stacks the controls top to bottom, skipping optional rows that are hidden. With scale 1
        /// a row is 20 pixels, a label-plus-control block advances 50, and the first block starts
        /// at 63. Visibility must be set before this runs, because only controls that are visible
        /// at that moment claim space.
        /// </summary>
        private void adjustPositions(object sender, EventArgs e)
        {
            double scale = this.CurrentAutoScaleDimensions.Height / 96f;
            // Ribbon height plus 160 scaled pixels; it is subtracted twice from the explorer
            // height when sizing the preview browser.
            double menuOffset = activeExplorer.CommandBars["Ribbon"].Height + 160 * scale;

            int rowHeight = (int) (20 * scale);
            int fieldOffset = (int) (50 * scale);

            int currentTop = (int) (63 * scale);

            // Each optional block puts its label at currentTop and its control one row lower, then
            // advances by a full fieldOffset.
            if (this.smartResponseItems.Visible)
            {
                smartResponseLabel.Top = currentTop;
                smartResponseItems.Top = currentTop + rowHeight;
                currentTop += fieldOffset;
            }

            if (this.internalNote.Visible)
            {
                internalNoteLabel.Top = currentTop;
                internalNote.Top = currentTop + rowHeight; 
                currentTop += fieldOffset;
            }

            if (this.numberMessagesSender.Visible)
            {
                NumberMessagesSenderLabel.Top = currentTop;
                numberMessagesSender.Top = currentTop + rowHeight;
                currentTop += fieldOffset;
            }

            // Each field control takes one row; a "--Space--" spacer takes half a row (10 pixels
            // at scale 1), which separates one field's controls from the next field's.
            foreach (var pair in fieldControls.WithIndex())
            {
                Control control = pair.Item1;
                control.Top = currentTop;
                if (control.Text.Equals("--Space--"))
                {
                    currentTop += rowHeight / 2;
                }
                else
                {
                    currentTop += rowHeight;
                }
            }

            // A fixed 10-pixel gap, not scaled, separates the field rows from the preview label.
            currentTop += 10;

            srpLabel.Top = currentTop;
            currentTop += rowHeight;

            srpWebBrowser.Top = currentTop;

            // The browser gets whatever height remains but never less than 200. Example: scale 1,
            // ribbon 100 so menuOffset 260, explorer height 1000, currentTop 200 gives 1000 − 520
            // − 200 = 280; with currentTop 400 the result would be 80, so 200 is used.
            int webBrowserHeight =
                Math.Max(200,
                    (int) (activeExplorer.Height / scale - menuOffset * 2 -
                     currentTop));
            srpWebBrowser.Height = webBrowserHeight;
            // exceptionLabel is given the same height as the browser.
            exceptionLabel.Height = webBrowserHeight;
            // One extra row of space is left below the browser before the create button.
            currentTop += webBrowserHeight + rowHeight;

            createSmartResponseButton.Top = currentTop;
            currentTop += fieldOffset;

            // Buttons below the create button advance by a fixed, unscaled 35 pixels each.
            int buttonHeight = 35;

            respondWithSalutation.Top = currentTop;
            currentTop += buttonHeight;

            if (this.routingButton.Visible)
            {
                routingButton.Top = currentTop;
                currentTop += buttonHeight;
            }

            if (this.finishMessageButton.Visible)
            {
                finishMessageButton.Top = currentTop;
                currentTop += buttonHeight;
            }

            // User action buttons go last, in the order they were created, i.e. the order of
            // availableUserActions.
            foreach (var control in this.userActionButtons)
            {
                control.Top = currentTop;
                currentTop += buttonHeight;
            }
        }
        
        /// <summary>
        /// Builds the class combo entries: the given topics plus "Standard" if it is missing,
        /// sorted, then the store names unsorted at the end when routing is active for the mail's
        /// folder. Example: topics ["B", "A"] with routing off give ["A", "B", "Standard"].
        /// </summary>
        private string[] generateClassItems(List<string> topics, MailItem mailItem)
        {
            List<string> classItems = new List<string>();

            foreach (string s in topics)
            {
                classItems.Add(s);
            }

            if (!classItems.Contains("Standard"))
            {
                classItems.Add("Standard");
            }

            classItems.Sort();

            // Routing is decided by the settings of the mail's own parent folder, not by the
            // explorer's current folder.
            using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.Parent, "currentFolder"))
            {
                LorlerixSetting lorlerixSetting =
                    lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);
                if (lorlerixSetting.isDefined() && lorlerixSetting.routingIsActivated)
                {
                    // Append route items
                    classItems.AddRange(outlookStoreNames);
                }
            }

            return classItems.ToArray();
        }

        /// <summary>
        /// Returns the proposals' labels in the same order as the list passed in.
        /// </summary>
        private string[] generateSmartResponseItems(List<SmartResponse> smartResponses)
        {
            List<string> smartResponseItems = new List<string>();

            foreach (SmartResponse smartResponse in smartResponses)
            {
                smartResponseItems.Add(smartResponse.label);
            }

            return smartResponseItems.ToArray();
        }

        /// <summary>
        /// Walks the InnerException chain and returns the first WebException found below the given
        /// exception; the given exception itself is not tested, and null is returned when the chain
        /// holds none.
        /// </summary>
        private System.Net.WebException findWebException(Exception exception)
        {
            Exception exceptionTmp = exception;

            while (exceptionTmp.InnerException != null)
            {
                exceptionTmp = exceptionTmp.InnerException;
                if (exceptionTmp is System.Net.WebException webException)
                {
                    return webException;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows an error to the user in exceptionLabel and resets the cursor. A LorlerixException
        /// carries a message meant for display and is logged only when debug logging is on; any
        /// other exception is logged as an error and shown through its nearest inner WebException
        /// message, or its own message if there is none.
        /// </summary>
        public void exceptionHandling(Exception exception)
        {
            // Installs a WinForms synchronization context on the calling thread, so awaits started
            // from this thread afterwards resume on its message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            if (exception is LorlerixException)
            {
                if (LOGGER.IsDebugEnabled)
                {
                    LOGGER.Warn("Lorlerix Exception", exception);
                }
                this.exceptionLabel.Text = exception.Message;
            }
            else
            {
                LOGGER.Error("Error:", exception);

                System.Net.WebException webException = findWebException(exception);
                if (webException != null)
                {
                    this.exceptionLabel.Text = webException.Message;
                }
                else
                {
                    this.exceptionLabel.Text = exception.Message;
                }
            }
            // This must come after any updateSmartResponseVisibility(false, …) call, since that
            // method always hides exceptionLabel.
            this.exceptionLabel.Visible = true;
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Handles a selection change: hides the panel, resolves the single selected mail and its
        /// folder settings, and for a message not fetched before requests proposals and passes them
        /// to updateSmartResponseProposals. Every failure, including the LorlerixExceptions thrown
        /// here for missing settings, blacklisted folders or no mail, ends in exceptionHandling.
        /// </summary>
        private async void selectionChange()
        {
            
            try
            {
                // Hides everything first, so the previous message's proposals are never left on
                // screen while the new one loads or fails.
                updateSmartResponseVisibility(false, null);
                using (DisposableCom<MailItem> mailItem = activeMailItem())
                {
                    if (mailItem != null)
                    {
                        using (var currentFolderCom = new DisposableCom<MAPIFolder>(mailItem.resource.Parent, "currentFolder"))
                        {
                            LorlerixSetting lorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(currentFolderCom.resource);
                            // A folder without defined settings counts as an unconnected account.
                            if (lorlerixSetting == null || !lorlerixSetting.isDefined())
                            {
                                throw new LorlerixException(translation.get(Translation.srAccountNotConnected));
                            }

                            // Reselecting the message whose proposals are already being requested
                            // does nothing; updateSmartResponseProposals later resets
                            // currentMailItem to "unset".
                            if (!mailItem.resource.EntryID.Equals(this.currentMailItem))
                            {
                                this.currentMailItem = mailItem.resource.EntryID;

                                this.Cursor = Cursors.WaitCursor;

                                // metadataFields only returns field values when the stored
                                // proposals belong to this very message; for a new message it
                                // yields an empty list.
                                EmailMessage emailMessage = EmailMessage.fromMailItem(mailItem.resource, metadataFields(mailItem.resource, false, lorlerixSetting));
                                if (emailMessage != null)
                                {
                                    // Set before the await below so its continuation, which
                                    // updates controls, runs on the UI thread.
                                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                                    // Both a category model id and an API token must be non-empty,
                                    // otherwise the account counts as not connected.
                                    if (lorlerixSetting.categoryModelId.Length == 0 || lorlerixSetting.apiToken.Length == 0)
                                    {
                                        throw new LorlerixException(translation.get(Translation.srAccountNotConnected));
                                    }

                                    // The folder name is compared with the outbox, drafts and RSS
                                    // folder names of the explorer's current store; a name match
                                    // anywhere stops the fetch.
                                    HashSet<string> blacklistedFolder = getBlackListedFolders();
                                    using (var folderCom = new DisposableCom<Folder>(mailItem.resource.Parent as Folder, "folder"))
                                    { 
                                        if (blacklistedFolder.Contains(folderCom.resource.Name))
                                        {
                                            throw new LorlerixException(translation.get(Translation.srBlacklistedFolder));
                                        }
                                    }

                                    FetchSmartResponseBackgroundTask fetchMailForSmartResponseBackgroundTask =
                                        new FetchSmartResponseBackgroundTask(lorlerixSetting, httpClient);
                                    // The result is passed straight on;
                                    // updateSmartResponseProposals itself checks that it still
                                    // matches the selected mail.
                                    SmartResponseProposals result =
                                        await fetchMailForSmartResponseBackgroundTask.RunAsync(emailMessage);
                                    
                                    updateSmartResponseProposals(result);
                                }
                            }

                            // The normal path returns here; the throw below is reached only when
                            // no mail item was obtained.
                            return;
                        }
                    }
                    throw new LorlerixException(translation.get(Translation.srMessageNotProcessed));
                }
            }
            catch (Exception e)
            {
                exceptionHandling(e);
            }
        }

        /// <summary>
        /// Returns the name of the given default folder in the store; GetDefaultFolder throws a
        /// COMException when the store has no such folder.
        /// </summary>
        private string getDefaultFolderName(OlDefaultFolders olDefaultFolder, Store currentStore)
        {
            using (var folderCom = new DisposableCom<MAPIFolder>(currentStore.GetDefaultFolder(olDefaultFolder), "mapi-folder"))
            {
                return folderCom.resource.Name;
            }
        }

        /// <summary>
        /// Collects the names of the outbox, drafts and RSS feeds folders of the explorer's current
        /// store. All three lookups share one try, so a COMException on any of them skips the
        /// remaining ones and returns the names gathered so far, possibly an empty set.
        /// </summary>
        private HashSet<string> getBlackListedFolders()
        {
            using (var currentStore = getCurrentStore())
            {
                HashSet<String> blacklistedFolders = new HashSet<string>();
                try
                {
                    blacklistedFolders.Add(getDefaultFolderName(OlDefaultFolders.olFolderOutbox, currentStore.resource));
                    blacklistedFolders.Add(getDefaultFolderName(OlDefaultFolders.olFolderDrafts, currentStore.resource));
                    blacklistedFolders.Add(getDefaultFolderName(OlDefaultFolders.olFolderRssFeeds, currentStore.resource));
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    /* Could happen, when the store does not support the requested folder */
                }

                return blacklistedFolders;
            }
        }
        /// <summary>
        /// Answers the selected mail with the selected proposal: checks mandatory fields, fills the
        /// proposal's variables from panel fields and, if needed, a FieldInputForm, opens a reply
        /// or forward with the text, recipients and fetched attachments, marks the mail read, and
        /// reports the use to the backend. The stopwatch only feeds the debug log.
        /// </summary>
        private async void consumeSmartResponse_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            LOGGER.Debug("1: start consuming smart response: " + stopwatch.ElapsedMilliseconds);

            try
            {
                SmartResponse smartResponse = this.selectedSmartResponse;
                bool mandatoryFieldsFilled = true;

                // Mandatory boxes are checked only when the proposal still contains unresolved
                // variables; empty ones are painted red and the whole answer is skipped.
                if (smartResponse.hasUnresolvedVariables())
                {
                    foreach (TextBox mandatoryTextBox in this.fieldTextBoxesMandatory)
                    {
                        if (mandatoryTextBox.Text.Length == 0)
                        {
                            mandatoryTextBox.BackColor = Color.FromArgb(255, 109, 106);
                            mandatoryFieldsFilled = false;
                        }
                    }
                }

                LOGGER.Debug("2: mandatory fields: " + stopwatch.ElapsedMilliseconds);

                bool proceed = true;
                List<MetadataField> newMetadataFields = new List<MetadataField>();

                if (mandatoryFieldsFilled)
                {
                    using (var mailItem = activeMailItem())
                    {
                        using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.resource.Parent, "parent"))
                        {
                            LOGGER.Debug("3: mail item: " + stopwatch.ElapsedMilliseconds);
                            LorlerixSetting lorlerixSetting = this.lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);

                            if (smartResponse != null && lorlerixSetting.isDefined() && mailItem != null)
                            {
                                LOGGER.Debug("4: account settings: " + stopwatch.ElapsedMilliseconds);
                                // Captures the variable names before enrichment, because the
                                // dialog below must offer fields for all of them, not only for
                                // those still open afterwards.
                                List<string> encodedVariablesInSmartResponses = smartResponse.unresolvedVariables();
                                List<MetadataField> currentMetadataFields = this.metadataFields(mailItem.resource, false, lorlerixSetting);
                                // Fills in whatever the panel's current field values can resolve;
                                // only variables still open afterwards open the input dialog.
                                smartResponse.enrichSmartResponseText(currentMetadataFields);

                                if (smartResponse.unresolvedVariables().Count > 0)
                                {
                                    // The dialog lists three sets: known fields named by a
                                    // variable, every StringArray field, and a default field for
                                    // each variable name that no known field matches. Example:
                                    // variables ["a", "b"] where only "a" is a known field give
                                    // the field "a" plus defaultField("b").
                                    IEnumerable<AvailableField> unresolvedAvailableFields =
                                        this.smartResponseProposals.availableFields.Where(field =>
                                            encodedVariablesInSmartResponses.Contains(field.fieldNameId));

                                    IEnumerable<AvailableField> stringArrayFields =
                                        this.smartResponseProposals.availableFields.Where(field =>
                                            field.fieldType.Equals("StringArray"));

                                    IEnumerable<AvailableField> unresolvedDefaultAvailableFields =
                                        (from unresolvedVariable in encodedVariablesInSmartResponses
                                            where !(from field in unresolvedAvailableFields
                                                    select field.fieldNameId)
                                                .Contains(unresolvedVariable)
                                            select AvailableField.defaultField(unresolvedVariable));

                                    FieldInputForm fieldInputForm =
                                        new FieldInputForm(
                                            unresolvedAvailableFields.Union(unresolvedDefaultAvailableFields).Union(stringArrayFields).ToList(),
                                            this.smartResponseProposals.metadata.Union(currentMetadataFields).ToList(),
                                            this.translation, this.outlookTheme);

                                    // Cancelling the dialog sets proceed to false, so no draft is
                                    // created and nothing is reported.
                                    if (fieldInputForm.ShowDialog() == DialogResult.OK)
                                    {
                                        newMetadataFields = fieldInputForm.getNewMetadataFields();
                                    }
                                    else
                                    {
                                        proceed = false;
                                    }
                                }

                                if (proceed)
                                {
                                    MailItem responseMailItem = null;
                                    // A proposal whose forwardReceivedAttachmentsStatus is
                                    // "active" is sent as a forward, which keeps the received
                                    // attachments; any other value produces a plain reply.
                                    if (smartResponse.forwardReceivedAttachmentsStatus.Equals("active"))
                                    {
                                        responseMailItem = mailItem.resource.Forward();
                                    }
                                    else
                                    {
                                        responseMailItem = mailItem.resource.Reply();
                                    }

                                    LOGGER.Debug("5: response mail item: " + stopwatch.ElapsedMilliseconds);

                                    using (var responseMail = new DisposableCom<MailItem>(responseMailItem, "response"))
                                    {
                                        responseMail.resource.Display();
                                        LOGGER.Debug("9: display: " + stopwatch.ElapsedMilliseconds);

                                        // A second enrichment applies the values just typed into
                                        // the dialog before the text is written into the draft
                                        // body.
                                        smartResponse.enrichSmartResponseText(newMetadataFields);
                                        this.writeSmartResponseToBody(smartResponse.smartResponse, responseMail.resource, true);
                                        LOGGER.Debug("7: writeSmartResponseToBody: " + stopwatch.ElapsedMilliseconds);

                                        // These assignments replace the recipients that Reply or
                                        // Forward filled in with the proposal's addresses.
                                        responseMail.resource.To = smartResponse.receivingAddress;
                                        responseMail.resource.CC = smartResponse.ccRecipient;
                                        responseMail.resource.BCC = smartResponse.bccRecipient;

                                        // Attachment contents are not part of the proposal shown,
                                        // so the proposal is requested again by topic, response
                                        // id, address and language; the first classification
                                        // response of that result supplies the attachments.
                                        if (smartResponse.hasAttachments)
                                        {
                                            FetchSmartResponseProposalCommand fetchSmartResponseProposalCommand =
                                                new FetchSmartResponseProposalCommand(
                                                    this.smartResponseProposals.classification.topicId,
                                                    smartResponse.id,
                                                    smartResponse.receivingAddress,
                                                    this.smartResponseProposals.language);

                                            SmartResponseProposals attachmentProposals =
                                                await new FetchSmartResponseBackgroundTask(lorlerixSetting, Globals.LorlerixOutlookAddon.httpClient)
                                                    .RunAsync(fetchSmartResponseProposalCommand);

                                            if (attachmentProposals.classificationSmartResponses().Count() > 0)
                                            {
                                                SmartResponse attachmentSmartResponse = attachmentProposals.classificationSmartResponses()[0];
                                                // Files are written to a "lorlerix" folder under the
                                                // temp path, which is created when missing.
                                                string attachmentDirectory = Path.Combine(Path.GetTempPath(), "lorlerix");
                                                if (!Directory.Exists(attachmentDirectory))
                                                {
                                                    Directory.CreateDirectory(attachmentDirectory);
                                                }

                                                using (var attachments = new DisposableCom<Attachments>(responseMail.resource.Attachments, "attachments"))
                                                {
                                                    foreach (Attachment attachment in attachmentSmartResponse.attachments)
                                                    {
                                                        // Path.GetFileName keeps only the last part of the
                                                        // server-given name, so each file lands directly in
                                                        // that folder; a file with the same name from an
                                                        // earlier answer is overwritten.
                                                        string attachmentPath = Path.Combine(attachmentDirectory, Path.GetFileName(attachment.filename));
                                                        byte[] attachmentBytes = Convert.FromBase64String(attachment.base64String);
                                                        File.WriteAllBytes(attachmentPath, attachmentBytes);

                                                        // The Attachment returned by Add is wrapped only so
                                                        // its wrapper is disposed at once.
                                                        using (new DisposableCom<Microsoft.Office.Interop.Outlook.Attachment>(attachments.resource.Add(attachmentPath), "attachment"))
                                                        {
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        LOGGER.Debug("8: attachments: " + stopwatch.ElapsedMilliseconds);
                                    }

                                    // The original mail is marked read once the draft exists.
                                    mailItem.resource.UnRead = false;

                                    ConsumeSmartResponseProposalCommand consumeSmartResponseProposalCommand =
                                        new ConsumeSmartResponseProposalCommand();
                                    consumeSmartResponseProposalCommand.emailId = this.smartResponseProposals.messageId;
                                    consumeSmartResponseProposalCommand.smartResponseProposalId = smartResponse.id;

                                    ConsumeSmartResponseProposalBackgroundTask consumeSmartResponseProposalBackgroundTask =
                                        new ConsumeSmartResponseProposalBackgroundTask(lorlerixSetting, this.httpClient);
                                    // A failing report is shown through exceptionHandling but
                                    // leaves the opened draft as it is.
                                    try
                                    {
                                        await consumeSmartResponseProposalBackgroundTask.RunAsync(consumeSmartResponseProposalCommand);
                                        LOGGER.Debug("10: consume call: " + stopwatch.ElapsedMilliseconds);
                                    }
                                    catch (Exception ex)
                                    {
                                        exceptionHandling(ex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // This one specific COM error code is shown to the user as the draft-open message;
                // all other COM errors are only logged.
                if (ex.ErrorCode == -2147467259)
                {
                    MessageBox.Show(translation.get(Translation.srDraftCurrentlyOpen));
                }
                else
                {
                    LOGGER.Error(ex);
                }
            }
            catch (Exception ex)
            {
                // Other failures are only logged here, not shown in the panel.
                LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Returns the selected item wrapped for disposal when exactly one item is selected and it
        /// is a MailItem. A single non-mail item throws with its type name appended to the message;
        /// zero or several selected items throw the multiple-messages error.
        /// </summary>
        private DisposableCom<MailItem> activeMailItem()
        {
            if (activeExplorer.Selection.Count == 1)
            {
                // Outlook selections are indexed from 1, so this is the one selected item.
                object selectedItem = activeExplorer.Selection[1];
                if (selectedItem is MailItem)
                {
                    return new DisposableCom<MailItem>(selectedItem as MailItem, "mailItem");
                }
                String typeName = Information.TypeName(selectedItem);
                throw new LorlerixException(translation.get(Translation.srMessageType) + typeName);
            }

            throw new LorlerixException(translation.get(Translation.srMultipleMessages));
        }

        /// <summary>
        /// Reports the mail as finished to the backend when its folder settings are defined. Being
        /// async void, it returns to the caller at its first await; errors are routed to
        /// exceptionHandling.
        /// </summary>
        private async void markMessageAsFinished(MailItem mailItem)
        {
            try
            {
                using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.Parent, "parent"))
                {
                    LorlerixSetting lorlerixSetting =
                        lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);

                    if (lorlerixSetting.isDefined() && mailItem != null)
                    {
                        // The message, including any panel field values, is built before the
                        // await, i.e. before the caller can move the mail.
                        EmailMessage emailMessage = EmailMessage.fromMailItem(mailItem, metadataFields(mailItem, false, lorlerixSetting));
                        SynchronizationContext.SetSynchronizationContext(
                            new WindowsFormsSynchronizationContext());
                        MarkMessageFinishedBackGroundTask markMessageFinishedBackGroundTask =
                            new MarkMessageFinishedBackGroundTask(lorlerixSetting, httpClient);
                        await markMessageFinishedBackGroundTask.RunAsync(emailMessage);
                    }

                    return;
                }
            }
            catch (Exception e)
            {
                exceptionHandling(e);
            }
        }
        /// <summary>
        /// Completion handler for the sender search started in updateSmartResponseProposals: shows
        /// the number of found messages when it is above zero and re-runs the layout so the count
        /// row gets its space.
        /// </summary>
        private void Application_AdvancedSearchComplete(Search searchObject)
        {
            using (var search = new DisposableCom<Search>(searchObject, "search"))
            {
                LOGGER.Debug("Search completed");
                
                try
                {
                    using (var searchResults = new DisposableCom<Results>(searchObject.Results, "searchResults"))
                    {
                        LOGGER.Debug("Found search results for " + searchResults.resource.Count + " messages");

                        // With no results the count row stays hidden, as it was when the panel was
                        // reset.
                        if (searchResults.resource.Count > 0)
                        {
                            this.numberMessagesSender.Text = searchResults.resource.Count + translation.get(Translation.srMessages);
                            this.numberMessagesSender.Visible = true;
                            this.NumberMessagesSenderLabel.Visible = true;
                        }
                        adjustPositions(null, null);
                    }
                }
                catch (System.Runtime.InteropServices.InvalidComObjectException) { } // No error recovery necessary
            }
        }

        /// <summary>
        /// Rebuilds the whole panel for a proposals result: checks that it belongs to the selected
        /// mail, saves client settings, starts a sender search, rebuilds the class list, the
        /// preview and the field controls and action menu, then lays everything out and makes it
        /// visible. Any failure goes to exceptionHandling.
        /// </summary>
        public void updateSmartResponseProposals(SmartResponseProposals smartResponseProposals)
        {

            LOGGER.Debug("Start updating smart response proposals for message " + smartResponseProposals.messageId);

            try
            {
                using (var mailItem = activeMailItem())
                {
                    using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.resource.Parent, "currentFolder"))
                    {
                        LorlerixSetting lorlerixSetting =
                            lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);
                        // Rejects results whose messageId differs from the one computed for the
                        // selected mail, so a late answer for a message the user has since left is
                        // not shown.
                        if (mailItem == null ||
                            smartResponseProposals == null ||
                            !smartResponseProposals.messageId.Equals(EmailMessage
                                .fromMailItem(mailItem.resource, metadataFields(mailItem.resource, false, lorlerixSetting)).messageId))
                        {
                            throw new LorlerixException(translation.get(Translation.srOldMessage));
                        }

                        using (var currentStore = getCurrentStore())
                        {
                            // Client settings that come with the result are stored through the
                            // persister.
                            lorlerixSetting.setAndSaveClientSettings(smartResponseProposals.clientSettings,  this.lorlerixSettingsPersister);
                            
                            // The sender search runs only for primary, additional Exchange
                            // mailboxes and Exchange public folder stores; for any other store the
                            // count row is hidden.
                            if (currentStore.resource.ExchangeStoreType.Equals(OlExchangeStoreType.olPrimaryExchangeMailbox)
                                || currentStore.resource.ExchangeStoreType.Equals(OlExchangeStoreType.olAdditionalExchangeMailbox) 
                                || currentStore.resource.ExchangeStoreType.Equals(OlExchangeStoreType.olExchangePublicFolder))
                            {
                                if (lorlerixSetting.searchIsActivated)
                                {
                                    using (var defaultFolder = new DisposableCom<MAPIFolder>(currentStore.resource.GetDefaultFolder(OlDefaultFolders.olFolderInbox), "default folder"))
                                    {
                                        // The search defaults to the mail's sender SMTP address.
                                        string replyToMailAddress = EmailMessage.getSmtpAddress(mailItem.resource);
                                        string searchMailAddress = replyToMailAddress;
                                        string searchMailFilter = null;

                                        if (smartResponseProposals.smartResponseProposals.Count > 0)
                                        {
                                            // The first proposal's receiving address replaces it
                                            // only if it contains "@". A value like "Name <addr>"
                                            // is then reduced to the part inside the angle
                                            // brackets by the regex.
                                            string tmpReceivingAddress = smartResponseProposals.smartResponseProposals[0].receivingAddress;
                                            if (tmpReceivingAddress.Contains("@"))
                                            {
                                                searchMailAddress = tmpReceivingAddress;
                                            }
                                            Regex regexAddress = new Regex(".*<(.*)>");
                                            var matchAddress = regexAddress.Match(searchMailAddress);
                                            if (matchAddress.Success && matchAddress.Groups.Count > 1)
                                            {
                                                searchMailAddress = matchAddress.Groups[1].Value;
                                            }

                                            this.currentSearchFilter = searchMailAddress;
                                            // Single quotes are doubled for the DASL string
                                            // literal; for example o'x becomes o''x.
                                            string escapedSearchMailAddress = searchMailAddress?.Replace("'", "''");

                                            // If the address is still the sender address it is
                                            // matched exactly on the sender address property;
                                            // otherwise it is matched on the sender name or as a
                                            // substring of the text description.
                                            if (searchMailAddress.Equals(replyToMailAddress))
                                            {
                                                searchMailFilter = "\"urn:schemas:httpmail:fromemail\" = '" + escapedSearchMailAddress + "'";
                                            }
                                            else
                                            {
                                                searchMailFilter = "(\"urn:schemas:httpmail:fromname\" = '" + escapedSearchMailAddress + "' OR \"urn:schemas:httpmail:textdescription\" LIKE '%" + escapedSearchMailAddress + "%')";
                                            }
                                        }
                                        else
                                        {
                                            // Without proposals, the search uses the sender
                                            // address only and the filter text gets the literal
                                            // prefix "von: ".
                                            this.currentSearchFilter = "von: " + searchMailAddress;
                                            string escapedSearchMailAddress = searchMailAddress?.Replace("'", "''");
                                            searchMailFilter = "\"urn:schemas:httpmail:fromemail\" = '" + escapedSearchMailAddress + "'";
                                        }

                                        if (searchMailFilter != null)
                                        {
                                            // The search scope is the store's root folder path;
                                            // AdvancedSearch runs asynchronously and its result
                                            // arrives in Application_AdvancedSearchComplete.
                                            var scopeObjectPath = currentStore.resource.GetRootFolder().FolderPath;
                                            this.application.AdvancedSearch("'" + scopeObjectPath + "'", searchMailFilter, true);
                                        }
                                    }
                                }
                                else
                                {
                                    this.numberMessagesSender.Visible = false;
                                    this.NumberMessagesSenderLabel.Visible = false;
                                }
                            }
                            else
                            {
                                this.numberMessagesSender.Visible = false;
                                this.NumberMessagesSenderLabel.Visible = false;
                            }

                            // The routing and finish buttons follow the settings of the mail's
                            // folder.
                            if (lorlerixSetting.routingIsActivated)
                            {
                                this.routingButton.Visible = true;
                            }
                            else
                            {
                                this.routingButton.Visible = false;
                            }

                            if (lorlerixSetting.finishMessageButton)
                            {
                                this.finishMessageButton.Visible = true;
                            }
                            else
                            {
                                this.finishMessageButton.Visible = false;
                            }

                            // Ensures later awaits started from this thread resume on the UI
                            // message loop.
                            SynchronizationContext.SetSynchronizationContext(
                                new WindowsFormsSynchronizationContext());

                            this.smartResponseProposals = smartResponseProposals;

                            // Suppresses goldStandardClassification_Click while the list is
                            // cleared and refilled and the classification is preselected.
                            this.isGoldStandardPaused = true;
                            classItems.Items.Clear();

                            classItems.Items.AddRange(generateClassItems(this.smartResponseProposals.topics, mailItem.resource));

                            // IndexOf returns −1 when the classification label is not among the
                            // items, which leaves no item selected.
                            classItems.SelectedIndex =
                                classItems.Items.IndexOf(this.smartResponseProposals.classification.label);

                            this.isGoldStandardPaused = false;

                            // The previous proposal selection is cleared and the preview shows the
                            // no-proposal text until a proposal is picked below.
                            smartResponseItems.Items.Clear();
                            smartResponseItems.ResetText();
                            this.selectedSmartResponse = null;
                            this.srpWebBrowser.DocumentText = style + translation.get(Translation.srNoSmartResponseAvailable); 

                            // The create button is enabled only if the result holds at least one
                            // proposal; the null check further down can disable it again.
                            if (this.smartResponseProposals.smartResponseProposals.Count == 0)
                            {
                                this.createSmartResponseButton.Enabled = false;
                            }
                            else
                            {
                                this.createSmartResponseButton.Enabled = true;
                            }

                            this.smartResponseItems.Visible = false;
                            this.smartResponseLabel.Visible = false;

                            List<SmartResponse> smartResponses =
                                this.smartResponseProposals.classificationSmartResponses();

                            // A single classification response is shown directly with the selector
                            // hidden; two or more fill the selector, which is shown and starts at
                            // the first entry.
                            if (smartResponses != null)
                            {
                                if (smartResponses.Count == 1)
                                {
                                    SmartResponse smartResponse = smartResponses[0];
                                    this.updateSmartResponse(smartResponse);
                                }
                                else if (smartResponses.Count > 1)
                                {
                                    smartResponseItems.Items.Clear();
                                    smartResponseItems.Items.AddRange(smartResponses.ToArray());
                                    this.smartResponseItems.Visible = true;
                                    this.smartResponseLabel.Visible = true;
                                    // Detaches the previous handler before attaching a new one, so
                                    // a selection change triggers exactly one updateSmartResponse.
                                    this.smartResponseItems.SelectedIndexChanged -= smartResponseItemsChanged;
                                    this.smartResponseItems.SelectedIndexChanged += smartResponseItemsChanged = new EventHandler((sender, e) =>
                                    {
                                        SmartResponse smartResponse = (SmartResponse) smartResponseItems.SelectedItem
                                            ;
                                        this.updateSmartResponse(smartResponse);
                                    });

                                    if (smartResponseItems.Items.Count > 0)
                                    {
                                        smartResponseItems.SelectedIndex = 0;
                                        this.updateSmartResponse((SmartResponse) smartResponseItems.Items[0]);
                                    }
                                }
                            }

                            // With no proposal selected, the create button is disabled regardless
                            // of the count check above.
                            if (this.selectedSmartResponse == null)
                            {
                                this.createSmartResponseButton.Enabled = false;
                            }

                            // Clearing the remembered EntryID makes the next selectionChange for
                            // the same mail fetch again.
                            currentMailItem = "unset";

                            int fieldNameWidth = 230;
                            int fieldLabelHeight = 13;

                            // The previous message's dynamic controls are removed from the panel
                            // before the lists are cleared and rebuilt.
                            foreach (Control control in fieldControls)
                            {
                                ThreadHelperClass.RemoveControl(this, control);
                            }

                            foreach (Button button in userActionButtons)
                            {
                                ThreadHelperClass.RemoveControl(this, button);
                            }

                            fieldControls.Clear();
                            fieldTextBoxesNonMandatory.Clear();
                            fieldComboBoxes.Clear();
                            fieldTextBoxesMandatory.Clear();

                            userActionsMenu.Items.Clear();
                            userActionButtons.Clear();

                            // Creates the controls for each active field. The label text is the
                            // translated fieldNameLabel, or the translated fieldNameId when the
                            // label is empty, followed by a colon.
                            foreach (AvailableField field in smartResponseProposals.activeFields())
                            {
                                Label fieldName = new Label();

                                if (field.fieldNameLabel.Length > 0)
                                {
                                    fieldName.Text = translation.get(field.fieldNameLabel) + ":";
                                }
                                else
                                {
                                    fieldName.Text = translation.get(field.fieldNameId) + ":";
                                }

                                fieldName.AutoSize = true;
                                fieldName.Location = new Point(8, 260);
                                fieldName.Size = new Size(fieldNameWidth, fieldLabelHeight);
                                fieldName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);

                                // StringArray fields not marked displayPopup become a combo box.
                                // Its items are the metadata values with the field's id, sorted;
                                // the value under id + "_selected" is preselected. Example: id "x"
                                // with values "b", "a" and "x_selected" = "b" lists a, b and
                                // selects b.
                                if (field.fieldType.Equals("StringArray") &&
                                    !field.displayInClientStatus.Equals("displayPopup"))
                                {
                                    string[] values = (from metadataField in smartResponseProposals.metadata
                                        where metadataField.metadataFieldId.Equals(field.fieldNameId)
                                        orderby metadataField.metadataValue
                                        select metadataField.metadataValue).ToArray();

                                    string selectedValue = (from metadataField in smartResponseProposals.metadata
                                        where metadataField.metadataFieldId.Equals(field.fieldNameId + "_selected")
                                        select metadataField.metadataValue).FirstOrDefault();


                                    // With no values the field gets neither label nor combo box,
                                    // only the spacer added below.
                                    if (values.Length > 0)
                                    {
                                        ColoredComboBox comboBox = new ColoredComboBox();
                                        comboBox.Items.AddRange(values);
                                        comboBox.SelectedIndex = 0;
                                        comboBox.AutoSize = true;
                                        comboBox.FormattingEnabled = true;
                                        comboBox.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);
                                        comboBox.Location = new Point(8, 35);
                                        comboBox.Size = new Size(this.Width - distance(), 23);
                                        comboBox.Tag = field.fieldNameId + "_selected";
                                        comboBox.BorderColor = outlookTheme.borderColor;
                                        comboBox.ButtonColor = outlookTheme.buttonColor;
                                        comboBox.BackColor = outlookTheme.backgroundColor;
                                        comboBox.ForeColor = outlookTheme.textForeColor;


                                        comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                                        comboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

                                        if (selectedValue != null)
                                        {
                                            comboBox.SelectedItem = selectedValue;
                                        }

                                        fieldControls.Add(fieldName);
                                        ThreadHelperClass.AddControl(this, fieldName);

                                        fieldControls.Add(comboBox);
                                        fieldComboBoxes.Add(comboBox);
                                        ThreadHelperClass.AddControl(this, comboBox);
                                    }
                                }
                                else
                                {
                                    // Non-editable fields show one label per metadata value whose
                                    // trimmed id matches and whose trimmed value is not empty; the
                                    // field name label is added only if such values exist.
                                    if (field.displayInClientStatus.Equals("displayNonEditable"))
                                    {
                                        IEnumerable<MetadataField> fieldMetadataFields =
                                            smartResponseProposals.metadata.Where(metadataField =>
                                                    metadataField.metadataFieldId.Trim().Equals(field.fieldNameId.Trim()))
                                                .Where(metadataField => (metadataField.metadataValue.Trim()).Length > 0);

                                        if (fieldMetadataFields.Count() > 0)
                                        {
                                            fieldControls.Add(fieldName);
                                            ThreadHelperClass.AddControl(this, fieldName);
                                        }

                                        // For "Link" fields an anchor such as <a href="T">L</a> is
                                        // shown as the text L and opens T when clicked; a value
                                        // without such an anchor is used as both text and target.
                                        if (field.fieldType.Equals("Link"))
                                        {
                                            foreach (MetadataField metadataField in fieldMetadataFields)
                                            {
                                                if (metadataField != null && metadataField.metadataValue.Length > 0)
                                                {
                                                    LinkLabel fieldValue = new LinkLabel();
                                                    String metadataFieldLabel = metadataField.metadataValue;
                                                    String linkTarget = metadataField.metadataValue;
                                                    try
                                                    {
                                                        Regex regex = new Regex("<a\\shref=\"(.*?)\">(.*?)<\\/a>");
                                                        
                                                        var match = regex.Match(metadataField.metadataValue);
                                                        if (match.Groups.Count >= 3)
                                                        {
                                                            metadataFieldLabel = match.Groups[2].Value;
                                                            linkTarget = match.Groups[1].Value;
                                                        }
                                                    }
                                                    catch (Exception regexException)
                                                    {
                                                        LOGGER.Warn("Could not check url with regex",
                                                            regexException);
                                                    }

                                                    fieldValue.Text = metadataFieldLabel;
                                                    fieldValue.LinkClicked += new LinkLabelLinkClickedEventHandler(
                                                        (unusedSender, e) =>
                                                        {
                                                            try
                                                            {
                                                                // Process.Start hands the target to the shell; a
                                                                // failure is only logged.
                                                                System.Diagnostics.Process.Start(linkTarget);
                                                            }
                                                            catch (Exception startProcessException)
                                                            {
                                                                LOGGER.Error(
                                                                    "Could not load the link: " + linkTarget,
                                                                    startProcessException);
                                                            }
                                                        });
                                                    fieldValue.ActiveLinkColor = Color.Blue;
                                                    fieldValue.VisitedLinkColor = Color.Blue;
                                                    fieldValue.LinkColor = Color.Blue;
                                                    fieldValue.DisabledLinkColor = Color.Blue;

                                                    fieldValue.AutoSize = true;
                                                    fieldValue.Left = 10;
                                                    fieldValue.Size = new Size(fieldNameWidth, fieldLabelHeight);
                                                    fieldValue.Tag = field.fieldNameId;

                                                    fieldControls.Add(fieldValue);
                                                    ThreadHelperClass.AddControl(this, fieldValue);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other non-editable values show their
                                            // normalizedValue; clicking one copies that shown text
                                            // to the clipboard.
                                            foreach (MetadataField metadataField in fieldMetadataFields)
                                            {
                                                if (metadataField != null && metadataField.metadataValue.Length > 0)
                                                {
                                                    Label fieldValue = new Label();
                                                    fieldValue.Text = metadataField.normalizedValue();
                                                    fieldValue.Cursor = Cursors.Hand;
                                                    ToolTip toolTip = new ToolTip();
                                                    toolTip.SetToolTip(fieldValue,
                                                        "Hier klicken um Wert zu kopieren");
                                                    fieldValue.Click += new EventHandler((sender, e) =>
                                                    {
                                                        fieldValue.Cursor = Cursors.WaitCursor;
                                                        Clipboard.SetText(fieldValue.Text);
                                                        fieldValue.Cursor = Cursors.Default;
                                                    });
                                                    fieldValue.AutoSize = true;
                                                    fieldValue.Left = 10;
                                                    fieldValue.Size = new Size(fieldNameWidth, fieldLabelHeight);
                                                    fieldValue.Tag = field.fieldNameId;

                                                    fieldControls.Add(fieldValue);
                                                    ThreadHelperClass.AddControl(this, fieldValue);
                                                }
                                            }
                                        }
                                    }
                                    else if (field.displayInClientStatus.Equals("displayEditableNonMandatory"))
                                    {
                                        // Non-mandatory text boxes are prefilled with the first
                                        // metadata value whose id matches exactly, or left empty.
                                        MetadataField fieldMetadataField =
                                            smartResponseProposals.metadata.Where(metadataField =>
                                                metadataField.metadataFieldId.Equals(field.fieldNameId)).FirstOrDefault();
                                        ColoredTextBox fieldTextBox = new ColoredTextBox();

                                        if (fieldMetadataField != null)
                                        {
                                            fieldTextBox.Text = fieldMetadataField.metadataValue;
                                        }


                                        fieldTextBox.AutoSize = true;
                                        fieldTextBox.Left = 10;
                                        fieldTextBox.Size = new Size(this.Width - distance(), fieldLabelHeight);
                                        fieldTextBox.Tag = field.fieldNameId;
                                        fieldTextBox.BorderColor = outlookTheme.borderColor;
                                        fieldTextBox.BackColor = outlookTheme.backgroundColor;
                                        fieldTextBox.ForeColor = outlookTheme.textForeColor;
                                        

                                        fieldControls.Add(fieldName);
                                        ThreadHelperClass.AddControl(this, fieldName);

                                        fieldControls.Add(fieldTextBox);
                                        fieldTextBoxesNonMandatory.Add(fieldTextBox);
                                        ThreadHelperClass.AddControl(this, fieldTextBox);
                                    }
                                    else if (field.displayInClientStatus.Equals("displayEditableMandatory"))
                                    {
                                        // Mandatory boxes are prefilled the same way; the handler
                                        // below keeps their color in step with whether they are
                                        // empty.
                                        MetadataField fieldMetadataField =
                                            smartResponseProposals.metadata.Where(metadataField =>
                                                metadataField.metadataFieldId.Equals(field.fieldNameId)).FirstOrDefault();
                                        ColoredTextBox fieldTextBox = new ColoredTextBox();

                                        if (fieldMetadataField != null)
                                        {
                                            fieldTextBox.Text = fieldMetadataField.metadataValue;
                                        }

                                        fieldTextBox.AutoSize = true;
                                        fieldTextBox.Left = 10;
                                        fieldTextBox.Size = new Size(this.Width - distance(), fieldLabelHeight);
                                        fieldTextBox.Tag = field.fieldNameId;
                                        fieldTextBox.BorderColor = outlookTheme.borderColor;
                                        fieldTextBox.BackColor = outlookTheme.backgroundColor;
                                        fieldTextBox.ForeColor = outlookTheme.textForeColor;

                                        // Put red color when the textbox content becomes empty
                                        fieldTextBox.TextChanged += new EventHandler((sender, e) =>
                                        {
                                            if (fieldTextBox.Text.Length == 0)
                                            {
                                                fieldTextBox.BackColor = Color.FromArgb(255, 109, 106);
                                            }
                                            else
                                            {
                                                // A filled box is set to white, not to the theme
                                                // background used at creation.
                                                fieldTextBox.BackColor = Color.White;
                                            }
                                        });

                                        fieldControls.Add(fieldName);
                                        ThreadHelperClass.AddControl(this, fieldName);

                                        fieldControls.Add(fieldTextBox);
                                        fieldTextBoxesMandatory.Add(fieldTextBox);
                                        ThreadHelperClass.AddControl(this, fieldTextBox);
                                    }
                                }

                                // A spacer is added after every field, even when the field
                                // produced no visible controls, so adjustPositions leaves a
                                // half-row gap for each one.
                                Label fieldNameLabelSpace = new Label();
                                fieldNameLabelSpace.Text = "--Space--";
                                fieldControls.Add(fieldNameLabelSpace);
                            }

                            // The menu is rebuilt on each refresh: a root item holding the user
                            // actions, then a separator if there are any, then the fixed entries.
                            ToolStripMenuItem userActionRootItem =
                                new ToolStripMenuItem(translation.get(Translation.srActions));
                            userActionRootItem.BackColor = outlookTheme.backgroundColor;
                            userActionRootItem.ForeColor = outlookTheme.textForeColor;
                            userActionsMenu.Items.Add(userActionRootItem);

                            foreach (AvailableUserAction userAction in smartResponseProposals
                                .availableUserActions)
                            {
                                // One handler serves both the menu item and the button of this
                                // action. It checks the mandatory boxes, asks for input fields
                                // missing from the metadata, sends the action with the message and
                                // metadata, and shows the returned proposals; failures go to
                                // exceptionHandling and the cursor is always reset.
                                EventHandler userActionHandler = async (sender, e) =>
                                {
                                    try
                                    {
                                        bool mandatoryFieldsFilled = true;
                                        // Unlike the answer path, mandatory boxes are checked here
                                        // every time; any empty one stops the action.
                                        foreach (TextBox mandatoryTextBox in this.fieldTextBoxesMandatory)
                                        {
                                            if (mandatoryTextBox.Text.Length == 0)
                                            {
                                                mandatoryTextBox.BackColor = Color.FromArgb(255, 109, 106);
                                                mandatoryFieldsFilled = false;
                                            }
                                        }

                                        if (!mandatoryFieldsFilled)
                                        {
                                            return;
                                        }

                                        using (var actionMailItem = activeMailItem())
                                        {
                                            using (var actionFolder = new DisposableCom<MAPIFolder>(actionMailItem.resource.Parent, "currentFolder"))
                                            {
                                                LorlerixSetting actionSetting =
                                                    lorlerixSettingsPersister.loadLorlerixSettings(actionFolder.resource);

                                                if (actionSetting != null)
                                                {
                                                    UserActionCommand userActionCommand =
                                                        new UserActionCommand();
                                                    userActionCommand.actionId = userAction.actionId;

                                                    UserActionBackgroundTask userActionBackgroundTask =
                                                        new UserActionBackgroundTask(actionSetting,
                                                            this.httpClient);
                                                    SynchronizationContext.SetSynchronizationContext(
                                                        new WindowsFormsSynchronizationContext());

                                                    // Passing true adds the older proposal metadata not
                                                    // overridden by the panel and, when raw message
                                                    // transfer is on, the message in two encoded forms.
                                                    List<MetadataField> actionMetadataFields =
                                                        this.metadataFields(actionMailItem.resource, true, actionSetting);

                                                    // An input field counts as unresolved when no
                                                    // metadata field carries its id. Example: inputs
                                                    // ["a", "b"] with metadata only for "a" leave ["b"].
                                                    List<string> unresolvedInputFields =
                                                        userAction.actionInputFields.Where(inputField =>
                                                            actionMetadataFields.Where(metadataField =>
                                                                metadataField.metadataFieldId.Equals(inputField)).Count() == 0).ToList();

                                                    List<MetadataField> newMetadataFields = new List<MetadataField>();
                                                    bool proceed = true;

                                                    if (unresolvedInputFields.Count > 0)
                                                    {
                                                        IEnumerable<AvailableField> unresolvedAvailableFields =
                                                            this.smartResponseProposals.availableFields.Where(field =>
                                                                unresolvedInputFields.Contains(field.fieldNameId));


                                                        IEnumerable<AvailableField> unresolvedDefaultAvailableFields =
                                                            (from unresolvedVariable in unresolvedInputFields
                                                                where !(from field in unresolvedAvailableFields
                                                                        select field.fieldNameId)
                                                                    .Contains(unresolvedVariable)
                                                                select AvailableField.defaultField(unresolvedVariable));

                                                        // Unlike the answer path, no StringArray fields are
                                                        // added here and only the proposal metadata is
                                                        // passed to the form.
                                                        FieldInputForm fieldInputForm =
                                                            new FieldInputForm(
                                                                unresolvedAvailableFields.Union(
                                                                    unresolvedDefaultAvailableFields).ToList(),
                                                                this.smartResponseProposals.metadata,
                                                                this.translation, this.outlookTheme);
                                                        DialogResult dialogResult = fieldInputForm.ShowDialog();

                                                        if (dialogResult == DialogResult.OK)
                                                        {
                                                            newMetadataFields = fieldInputForm.getNewMetadataFields();
                                                        }
                                                        else
                                                        {
                                                            proceed = false;
                                                        }
                                                    }

                                                    if (proceed)
                                                    {
                                                        // Values typed into the dialog are appended after
                                                        // the collected metadata.
                                                        List<MetadataField> allMetadataFields =
                                                            actionMetadataFields.Concat(newMetadataFields).ToList();

                                                        try
                                                        {
                                                            this.Cursor = Cursors.WaitCursor;
                                                            // The panel is hidden while the action runs;
                                                            // updateSmartResponseProposals shows it again with
                                                            // the result.
                                                            updateSmartResponseVisibility(false, null);

                                                            userActionCommand.message =
                                                                EmailMessage.fromMailItem(actionMailItem.resource, allMetadataFields);
                                                            SmartResponseProposals result =
                                                                await userActionBackgroundTask.RunAsync(userActionCommand);
                                                            this.updateSmartResponseProposals(result);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            /*
                                                             * If no proper attachment processing is possible,
                                                             * the user action should be executed again without
                                                             * the attached mail
                                                             */
                                                            LOGGER.Warn("Retry without metadatafields...");
                                                            // On any failure the action is sent once more with
                                                            // every EmlBase64 field removed, i.e. without the
                                                            // raw message copies, and the user is told
                                                            // afterwards; a failure of this retry goes to the
                                                            // outer catch.
                                                            List<MetadataField> metadataFieldsWithoutAttachment =
                                                                allMetadataFields.Where(field =>
                                                                    !field.metadataType.Equals("EmlBase64")).ToList();
                                                            userActionCommand.message =
                                                                EmailMessage.fromMailItem(actionMailItem.resource, metadataFieldsWithoutAttachment);
                                                            SmartResponseProposals result =
                                                                await userActionBackgroundTask.RunAsync(userActionCommand);
                                                            this.updateSmartResponseProposals(result);

                                                            MessageBox.Show(
                                                                translation.get(Translation
                                                                    .srUserActionWithoutAttachment));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LOGGER.Error("Could not execute user action", ex);
                                        this.exceptionHandling(ex);
                                    }
                                    finally
                                    {
                                        this.Cursor = Cursors.Default;
                                    }
                                };

                                ToolStripMenuItem userActionItem =
                                    new ToolStripMenuItem(userAction.actionLabel, null, userActionHandler);
                                userActionItem.BackColor = outlookTheme.backgroundColor;
                                userActionItem.ForeColor = outlookTheme.textForeColor;
                                userActionRootItem.DropDownItems.Add(userActionItem);

                                // The button copies the look, size and left edge of
                                // respondWithSalutation and starts hidden;
                                // updateSmartResponseVisibility shows it, and adjustPositions
                                // places it.
                                Button userActionButton = new Button();
                                userActionButton.Visible = false;
                                userActionButton.Cursor = Cursors.Hand;
                                userActionButton.FlatAppearance.BorderSize =
                                    respondWithSalutation.FlatAppearance.BorderSize;
                                userActionButton.FlatStyle = respondWithSalutation.FlatStyle;
                                userActionButton.Font = respondWithSalutation.Font;
                                userActionButton.ForeColor = respondWithSalutation.ForeColor;
                                userActionButton.BackColor = respondWithSalutation.BackColor;
                                userActionButton.Left = respondWithSalutation.Left;
                                userActionButton.Name = "routingButton";
                                userActionButton.Size = respondWithSalutation.Size;
                                userActionButton.TabIndex = 26;
                                userActionButton.Text = userAction.actionLabel;
                                userActionButton.UseVisualStyleBackColor = false;
                                userActionButton.Click += userActionHandler;
                                ThreadHelperClass.AddControl(this, userActionButton);
                                userActionButtons.Add(userActionButton);
                            }

                            // The separator appears only when at least one user action was added.
                            if (userActionRootItem.DropDownItems.Count > 0)
                            {
                                ToolStripSeparator userActionSeparator = new ToolStripSeparator();
                                userActionSeparator.BackColor = outlookTheme.backgroundColor;
                                userActionSeparator.ForeColor = outlookTheme.textForeColor;
                                userActionRootItem.DropDownItems.Add(userActionSeparator);
                            }

                            ToolStripMenuItem salutationOption = new ToolStripMenuItem(
                                translation.get(Translation.srSalutationLanguage), null, changeSalutation_Click);
                            salutationOption.BackColor = outlookTheme.backgroundColor;
                            salutationOption.ForeColor = outlookTheme.textForeColor;
                            userActionRootItem.DropDownItems.Add(salutationOption);

                            ToolStripMenuItem customerFinishedOption = new ToolStripMenuItem(
                                translation.get(Translation.srMarkAsFinished), null, markMessageAsFinished_Click);
                            customerFinishedOption.BackColor = outlookTheme.backgroundColor;
                            customerFinishedOption.ForeColor = outlookTheme.textForeColor;

                            userActionRootItem.DropDownItems.Add(customerFinishedOption);

                            // The update entry is offered only when the result carries a target
                            // for updateSmartResponses.
                            if (smartResponseProposals.updateSmartResponses != null)
                            {
                                ToolStripMenuItem updateSmartResponsesOption =
                                    new ToolStripMenuItem(translation.get(Translation.srUpdateSmartResponses), null,
                                        updateSmartResponses_Click);
                                updateSmartResponsesOption.BackColor = outlookTheme.backgroundColor;
                                updateSmartResponsesOption.ForeColor = outlookTheme.textForeColor;
                                userActionRootItem.DropDownItems.Add(updateSmartResponsesOption);
                            }

                            ToolStripMenuItem copyMessageIdOption =
                                new ToolStripMenuItem(translation.get(Translation.srCopyMessageId), null,
                                    copyMessageId_Click);
                            copyMessageIdOption.BackColor = outlookTheme.backgroundColor;
                            copyMessageIdOption.ForeColor = outlookTheme.textForeColor;
                            userActionRootItem.DropDownItems.Add(copyMessageIdOption);

                            // Layout runs after all controls exist and their visibility is set;
                            // visibility is then turned on with the folder settings so the routing
                            // button follows them.
                            adjustPositions(null, null);
                            adjustWidth(null, null);

                            updateSmartResponseVisibility(true, lorlerixSetting);

                            this.Cursor = Cursors.Default;

                            LOGGER.Debug("Finish updating smart response proposals...");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                exceptionHandling(exception);
            }
        }

        /// <summary>
        /// Shows a proposal in the preview with the panel style prepended. Sizes like "12pt", "3px"
        /// or "2em" are removed from the text first, so "font-size:12pt" becomes "font-size:" and
        /// the style's own fonts apply. A non-empty note is shown with a tooltip; otherwise the
        /// note row is hidden.
        /// </summary>
        void updateSmartResponse(SmartResponse smartResponse)
        {
            String smartResponseBodyTextWithoutFonts = 
                    Regex.Replace(smartResponse.smartResponse, "[0-9]+(pt|px|em)", String.Empty);
            this.selectedSmartResponse = smartResponse;
            this.srpWebBrowser.DocumentText = style + smartResponseBodyTextWithoutFonts;
            if (smartResponse.note.Length > 0)
            {
                this.internalNote.Text = smartResponse.note;
                internalNoteToolTip.SetToolTip(this.internalNote, smartResponse.note);

                this.internalNote.Visible = true;
                this.internalNoteLabel.Visible = true;
            }
            else
            {
                this.internalNote.Visible = false;
                this.internalNoteLabel.Visible = false;
            }
        }

        /// <summary>
        /// Returns the metadata to send with a request. Panel values are used only when the mail's
        /// mime id equals the stored proposals' messageId; any other mail, or a null mail, gets an
        /// empty list.
        /// </summary>
        private List<MetadataField> metadataFields(MailItem mailItem, bool isUserAction, LorlerixSetting lorlerixSetting)
        {
            if (mailItem != null)
            {
                String mailId = EmailMessage.mimeId(mailItem);

                if (smartResponseProposals != null && mailId.Equals(smartResponseProposals.messageId))
                {
                    IEnumerable<MetadataField> nonMandatory = (from fieldTextBox in this.fieldTextBoxesNonMandatory
                        select new MetadataField()
                        {
                            metadataFieldId = ((string) fieldTextBox.Tag),
                            metadataValue = fieldTextBox.Text
                        });

                    IEnumerable<MetadataField> mandatory = (from fieldTextBox in this.fieldTextBoxesMandatory
                        select new MetadataField()
                        {
                            metadataFieldId = ((string) fieldTextBox.Tag),
                            metadataValue = fieldTextBox.Text
                        });

                    IEnumerable<MetadataField> fieldComboBoxValues = from fieldComboBox in this.fieldComboBoxes
                        select new MetadataField()
                        {
                            metadataFieldId = ((string) fieldComboBox.Tag),
                            metadataValue = fieldComboBox.Text
                        };

                    // Text boxes and combo boxes become id/value pairs taken from Tag and Text;
                    // empty values are dropped.
                    List<MetadataField> newMetadataFields =
                        nonMandatory.Concat(mandatory).Concat(fieldComboBoxValues).Where(
                            metadata => metadata.metadataValue.Length > 0).ToList();
                    List<MetadataField> oldMetadataFields = new List<MetadataField>();
                    List<MetadataField> binaryMetadataFields = new List<MetadataField>();

                    // For user actions with raw transfer switched on, the message is added twice,
                    // once in the default save format and once as MHTML.
                    if (isUserAction && lorlerixSetting.transferRawMessageIsActivated)
                    {
                        binaryMetadataFields = binaryMetadataFields.Append(this.messageBase64MetadataField(mailItem)).Append(this.mimeBase64MetadataField(mailItem)).ToList();
                    }

                    // For user actions, older proposal metadata is kept unless the panel supplied
                    // a value with the same id. Example: old ids "a", "b" and panel id "a" add
                    // only the old "b".
                    if (this.smartResponseProposals != null & isUserAction)
                    {
                        oldMetadataFields = (from oldMetadata in this.smartResponseProposals.metadata
                            where !(from mf in newMetadataFields
                                    select mf.metadataFieldId)
                                .Contains(oldMetadata.metadataFieldId)
                            select oldMetadata).ToList();
                    }

                    // The order is panel values, then kept older values, then the binary copies.
                    return newMetadataFields.Concat(oldMetadataFields).Concat(binaryMetadataFields).ToList();
                }

                return (new List<MetadataField>());
            }

            return (new List<MetadataField>());
        }

        /// <summary>
        /// Saves the mail to a temp file with a unique GUID-based name, reads it back as Base64 and
        /// deletes the file; the field is typed "EmlBase64" with id "msg".
        /// </summary>
        private MetadataField messageBase64MetadataField(MailItem mailItem)
        {
            String mailPath = Path.Combine(Path.GetTempPath(), "lorlerix_" + Guid.NewGuid().ToString());
            mailItem.SaveAs(mailPath);
            String attachmentBase64String = Convert.ToBase64String(File.ReadAllBytes(mailPath));
            MetadataField attachmentMetadataField = new MetadataField();
            attachmentMetadataField.metadataType = "EmlBase64";
            attachmentMetadataField.metadataFieldId = "msg";
            attachmentMetadataField.metadataValue = attachmentBase64String;

            File.Delete(mailPath);

            return attachmentMetadataField;
        }

        /// <summary>
        /// Same as the method above, but saved as MHTML and sent under the id "mht".
        /// </summary>
        private MetadataField mimeBase64MetadataField(MailItem mailItem)
        {
            String mailPath = Path.Combine(Path.GetTempPath(), "lorlerix_" + Guid.NewGuid().ToString());
            mailItem.SaveAs(mailPath, OlSaveAsType.olMHTML);
            String attachmentBase64String = Convert.ToBase64String(File.ReadAllBytes(mailPath));
            MetadataField attachmentMetadataField = new MetadataField();
            attachmentMetadataField.metadataType = "EmlBase64";
            attachmentMetadataField.metadataFieldId = "mht";
            attachmentMetadataField.metadataValue = attachmentBase64String;

            File.Delete(mailPath);

            return attachmentMetadataField;
        }

        /// <summary>
        /// Sends a delete request for the mail's proposal when its folder settings are defined; a
        /// failure of the request is shown through exceptionHandling. Being async void, it returns
        /// to the caller at the await.
        /// </summary>
        private async void deleteMessage(MailItem mailItem)
        {
            LOGGER.Debug("delete message...");
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.Parent, "currentFolder"))
            {
                LorlerixSetting lorlerixSetting = this.lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);
                if (lorlerixSetting.isDefined())
                {
                    EmailMessage emailMessage = EmailMessage.fromMailItem(mailItem, metadataFields(mailItem, false, lorlerixSetting));

                    DeleteSmartResponseProposalBackgroundTask backgroundTask =
                        new DeleteSmartResponseProposalBackgroundTask(lorlerixSetting,
                            this.httpClient);
                    try
                    {
                        await backgroundTask.RunAsync(emailMessage);
                    }

                    catch (Exception ex)
                    {
                        exceptionHandling(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the label chosen by the user as the mail's classification. If the returned
        /// classification matches that label the panel is rebuilt from the result; otherwise the
        /// panel is only shown again as it was. Request failures go to exceptionHandling.
        /// </summary>
        private async void sendClassifyGoldStandardCommand(MailItem mailItem, string goldStandardLabel)
        {
            using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.Parent, "currentFolder"))
            {
                LorlerixSetting lorlerixSetting =
                    lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);
                ClassifyGoldStandardCommand classifyGoldStandardCommand =
                    new ClassifyGoldStandardCommand();
                classifyGoldStandardCommand.goldStandardLabel =
                    goldStandardLabel;
                // The message is built before the settings are checked, so metadataFields runs on
                // every call.
                classifyGoldStandardCommand.message =
                    EmailMessage.fromMailItem(mailItem, this.metadataFields(mailItem, false, lorlerixSetting));
                if (lorlerixSetting.isDefined())
                {
                    // Ensures the continuation after the await runs on the UI thread, where the
                    // panel is updated.
                    SynchronizationContext.SetSynchronizationContext(
                        new WindowsFormsSynchronizationContext());
                    ClassifyGoldStandardBackgroundTask
                        classifyGoldStandardBackgroundTask =
                            new ClassifyGoldStandardBackgroundTask(lorlerixSetting,
                                this.httpClient);
                    try
                    {
                        SmartResponseProposals result =
                            await classifyGoldStandardBackgroundTask.RunAsync(classifyGoldStandardCommand);
                        if (result.classification.label.Equals(goldStandardLabel))
                        {
                            this.updateSmartResponseProposals(result);
                        }
                        else
                        {
                            this.updateSmartResponseVisibility(true, lorlerixSetting);
                            this.Cursor = Cursors.Default;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.exceptionHandling(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the store of the explorer's current folder, which need not be the store of the
        /// selected mail. The folder wrapper is disposed here; the returned store wrapper must be
        /// disposed by the caller.
        /// </summary>
        private DisposableCom<Store> getCurrentStore()
        {
            using (var currentFolderMapiFolder =
                new DisposableCom<MAPIFolder>(this.activeExplorer.CurrentFolder, "MAPI-Folder"))
            {
                return new DisposableCom<Store>(currentFolderMapiFolder.resource.Store, "store");
            }
        }

        /// <summary>
        /// Reacts to a new class selection by sending it as the classification, unless
        /// isGoldStandardPaused marks a programmatic refill. The panel is hidden and the wait
        /// cursor stays until the classification path resets it.
        /// </summary>
        private void goldStandardClassification_Click(object sender, EventArgs e)
        {

            if (!this.isGoldStandardPaused)
            {
                this.updateSmartResponseVisibility(false, null);
                this.Cursor = Cursors.WaitCursor;

                using (var mailItem = activeMailItem())
                {
                    if (mailItem != null)
                    {
                        string goldStandardLabel = this.classItems.GetItemText(this.classItems.SelectedItem);
                        if (goldStandardLabel != null)
                        {
                            sendClassifyGoldStandardCommand(mailItem.resource, goldStandardLabel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the proposal area. exceptionLabel is always hidden; routing appears only
        /// when visible and the given settings have routing active. Hiding also hides the selector,
        /// note, sender count, field controls, action buttons, routing and finish buttons and
        /// clears the count text; showing leaves those optional rows to their callers.
        /// </summary>
        public void updateSmartResponseVisibility(bool visible, LorlerixSetting lorlerixSetting)
        {
            classItemsLabel.Visible = visible;
            createSmartResponseButton.Visible = visible;
            classItems.Visible = visible;
            srpWebBrowser.Visible = visible;
            exceptionLabel.Visible = false;
            respondWithSalutation.Visible = visible;
            srpLabel.Visible = visible;

            if (visible && lorlerixSetting != null && lorlerixSetting.routingIsActivated)
            {
                this.routingButton.Visible = visible;
            }
            else
            {
                this.routingButton.Visible = false;
            }

            foreach (var userActionButton in this.userActionButtons)
            {
                userActionButton.Visible = visible;
            }

            foreach (var control in this.fieldControls)
            {
                control.Visible = visible;
            }

            if (!visible)
            {
                smartResponseItems.Visible = false;
                smartResponseLabel.Visible = false;

                internalNote.Visible = false;
                internalNoteLabel.Visible = false;

                numberMessagesSender.Visible = false;
                NumberMessagesSenderLabel.Visible = false;
                numberMessagesSender.Text = "";

                foreach (var control in this.fieldControls)
                {
                    control.Visible = false;
                }

                foreach (var userActionButton in this.userActionButtons)
                {
                    userActionButton.Visible = false;
                }

                routingButton.Visible = false;
                finishMessageButton.Visible = false;
            }
        }

        /// <summary>
        /// The menu entry and the finish button share markMessageAsFinishedAndMove.
        /// </summary>
        private void markMessageAsFinished_Click(object sender, EventArgs e)
        {
            markMessageAsFinishedAndMove();
        }

        private void finishMessageButton_Click(object sender, EventArgs e)
        {
            markMessageAsFinishedAndMove();
        }

        /// <summary>
        /// Opens the update target from the current proposals through the shell.
        /// </summary>
        private void updateSmartResponses_Click(object sender, EventArgs e)
        {
            if (this.smartResponseProposals.updateSmartResponses != null)
            {
                System.Diagnostics.Process.Start(this.smartResponseProposals.updateSmartResponses);
            }
        }

        /// <summary>
        /// Copies the current proposals' message id to the clipboard.
        /// </summary>
        private void copyMessageId_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(this.smartResponseProposals.messageId);
        }

        /// <summary>
        /// Reports the mail as finished, then moves it into a direct subfolder of its current
        /// folder named "Erledigt", compared case-insensitively, marking it read first. Without
        /// such a subfolder the mail stays where it is; errors go to exceptionHandling and the
        /// cursor is always reset.
        /// </summary>
        private void markMessageAsFinishedAndMove()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                using (var mailItem = activeMailItem())
                {
                    // markMessageAsFinished is async void: it builds its message and returns at
                    // its first await, so the move below can happen before the backend call
                    // completes.
                    this.markMessageAsFinished(mailItem.resource);

                    using (var parentFolder = new DisposableCom<MAPIFolder>((MAPIFolder)mailItem.resource.Parent, "parentFolder"))
                    {
                        foreach (var folderCOM in parentFolder.resource.Folders)
                        {
                            using (var childFolder = new DisposableCom<MAPIFolder>((MAPIFolder)folderCOM, "childFolder"))
                            {
                                if (childFolder.resource.Name.Equals("Erledigt", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    mailItem.resource.UnRead = false;
                                    mailItem.resource.Move(childFolder.resource);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error("Could not mark the message as finished", ex);
                this.exceptionHandling(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
        
        /// <summary>
        /// Opens a SalutationForm for the selected mail, with the proposals' language and a
        /// salutation text taken from the first proposal whose topicLabel is "Anrede", or the
        /// translated default when none exists.
        /// </summary>
        private void changeSalutation_Click(object sender, EventArgs e)
        {
            try
            {
                using (var mailItem = activeMailItem())
                {
                    using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.resource.Parent, "currentFolder"))
                    {
                        LorlerixSetting lorlerixSetting =
                            lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource);

                        if (mailItem != null &&
                            lorlerixSetting != null &&
                            lorlerixSetting.isDefined())
                        {
                            EmailMessage emailMessage = EmailMessage.fromMailItem(mailItem.resource, metadataFields(mailItem.resource, false, lorlerixSetting));

                            string salutationBodyText = translation.get(Translation.srSalutation);
                            foreach (var smartResponseProposal in this.smartResponseProposals
                                .smartResponseProposals)
                            {
                                if (smartResponseProposal.topicLabel.Equals("Anrede"))
                                {
                                    // All tags are stripped with a non-greedy pattern; for example
                                    // "<p>Hi</p>" becomes "Hi".
                                    salutationBodyText = Regex.Replace(
                                            smartResponseProposal
                                                .smartResponse, "<.*?>", string.Empty);
                                    break;
                                }
                            }

                            SalutationForm salutationForm = new SalutationForm(
                                emailMessage,
                                Language.fromIso(this.smartResponseProposals.language, this.translation),
                                salutationBodyText,
                                this, lorlerixSetting, this.httpClient, this.translation);

                            salutationForm.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex);
                this.exceptionHandling(ex);
            }
        }

        /// <summary>
        /// Replies with the salutation proposal: fills the reply body and recipient, marks the
        /// original read, shows the draft and then reports the proposal as used; COM errors are
        /// handled as in consumeSmartResponse_Click.
        /// </summary>
        private async void respondWithSalutation_Click(object sender, EventArgs e)
        {
            try
            {
                SmartResponse salutationSmartResponse = smartResponseProposals.salutation();
                using (var mailItem = activeMailItem())
                {
                    if (mailItem != null && salutationSmartResponse != null)
                    {
                        using (var responseMail = new DisposableCom<MailItem>(mailItem.resource.Reply(), "response"))
                        {
                            mailItem.resource.UnRead = false;
                            this.writeSmartResponseToBody(salutationSmartResponse.smartResponse, responseMail.resource,
                                false);
                            responseMail.resource.To = salutationSmartResponse.receivingAddress;

                            responseMail.resource.Display();
                        }

                        // The consume report uses the settings of the mail's folder; a failing
                        // report is shown but leaves the draft open.
                        ConsumeSmartResponseProposalCommand consumeSmartResponseProposalCommand =
                            new ConsumeSmartResponseProposalCommand();
                        consumeSmartResponseProposalCommand.emailId = smartResponseProposals.messageId;
                        consumeSmartResponseProposalCommand.smartResponseProposalId = salutationSmartResponse.id;

                        using (var currentFolder = new DisposableCom<MAPIFolder>(mailItem.resource.Parent, "currentFolder"))
                        {
                            ConsumeSmartResponseProposalBackgroundTask consumeSmartResponseProposalBackgroundTask =
                                new ConsumeSmartResponseProposalBackgroundTask(lorlerixSettingsPersister.loadLorlerixSettings(currentFolder.resource),
                                    this.httpClient);
                            try
                            {
                                await consumeSmartResponseProposalBackgroundTask.RunAsync(
                                    consumeSmartResponseProposalCommand);
                            }
                            catch (Exception ex)
                            {
                                this.exceptionHandling(ex);
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                if (ex.ErrorCode == -2147467259)
                {
                    MessageBox.Show(translation.get(Translation.srDraftCurrentlyOpen));
                }
                else
                {
                    LOGGER.Error(ex);
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex);
                this.exceptionHandling(ex);
            }
        }

        /// <summary>
        /// Routes the mail to the target chosen in the class list; the panel is hidden during the
        /// move, and errors go to exceptionHandling.
        /// </summary>
        private void routingButton_Click(object sender, EventArgs e)
        {
            this.updateSmartResponseVisibility(false, null);
            this.Cursor = Cursors.WaitCursor;
            try
            {
                using (var mailItem = activeMailItem())
                {
                    if (mailItem != null)
                    {
                        string goldStandardLabel = this.classItems.GetItemText(this.classItems.SelectedItem);
                        if (goldStandardLabel != null)
                        {
                            this.moveMessage(goldStandardLabel, mailItem.resource);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error("Could not execute user action", ex);
                this.exceptionHandling(ex);
            }
        }

        /// <summary>
        /// Moves the mail by label: first to the inbox of a store whose display name equals the
        /// label exactly, otherwise to a direct inbox subfolder of the explorer's current store
        /// whose name matches it case-insensitively. If neither exists nothing is moved and no
        /// error is raised.
        /// </summary>
        void moveMessage(string goldStandardLabel, MailItem mailItem)
        {
            if (goldStandardLabel != null)
            {
                bool moved = false;

                using (var outlookStoresCOM = new DisposableCom<Stores>(application.Session.Stores, "stores"))
                {
                    foreach (var outlookStoreCOM in outlookStoresCOM.resource)
                    {
                        using (var storeCOM = new DisposableCom<Microsoft.Office.Interop.Outlook.Store>((Microsoft.Office.Interop.Outlook.Store) outlookStoreCOM, "store"))
                        {
                            // Store display names are compared case-sensitively, unlike the
                            // subfolder names below.
                            if (goldStandardLabel.Equals(storeCOM.resource.DisplayName))
                            {
                                using (var inboxFolderCOM = new DisposableCom<MAPIFolder>(storeCOM.resource.GetDefaultFolder(OlDefaultFolders.olFolderInbox), "inbox"))
                                {
                                    this.moveMessage(inboxFolderCOM.resource, mailItem);
                                    moved = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!moved)
                {
                    using (var currentStoreCOM = this.getCurrentStore())
                    {
                        using (var inboxFolderCOM = new DisposableCom<MAPIFolder>(currentStoreCOM.resource.GetDefaultFolder(OlDefaultFolders.olFolderInbox), "inbox"))
                        {
                            foreach (var childFolderCOM in inboxFolderCOM.resource.Folders)
                            {
                                using (var childFolder = new DisposableCom<MAPIFolder>(childFolderCOM as MAPIFolder, "childFolderResource"))
                                {
                                    if (goldStandardLabel.Equals(childFolder.resource.Name, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        this.moveMessage(childFolder.resource, mailItem);
                                        moved = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the mail into the target folder unless the folder name and store display name both
        /// equal those of its current folder. Example: the same name in another store still moves
        /// it. A moved mail is marked unread and a send/receive is started.
        /// </summary>
        private void moveMessage(MAPIFolder targetFolder, MailItem mailItem)
        {
            using (var parentFolder = new DisposableCom<MAPIFolder>(mailItem.Parent as MAPIFolder, "parentFolder"))
            {
                using (var currentStore = new DisposableCom<Microsoft.Office.Interop.Outlook.Store>(parentFolder.resource.Store, "store"))
                {
                    using (var targetStore = new DisposableCom<Microsoft.Office.Interop.Outlook.Store>(targetFolder.Store, "store"))
                    {

                        if (!parentFolder.resource.Name.Equals(targetFolder.Name) || !currentStore.resource.DisplayName.Equals(targetStore.resource.DisplayName))
                        {
                            mailItem.UnRead = true;
                            mailItem.Move(targetFolder);
                            using (var ns = new DisposableCom<NameSpace>(application.GetNamespace("MAPI"), "NameSpace"))
                            {
                                ns.resource.SendAndReceive(false);
                            }
                            /*
                             * By default, SendAndReceive should retrieve all new messages in Outlook 2000 and later.
                             * In Outlook 2003 and later, if you specify False for the ShowProgress parameter,
                             * it will retrieve and process all new messages without updating Outlook's status bar
                             * with the progress. In Outlook 2002 and later, if you specify True, a new message and
                             * progress window will be displayed.
                             */
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.createSmartResponseButton = new System.Windows.Forms.Button();
            this.exceptionLabel = new System.Windows.Forms.Label();
            this.respondWithSalutation = new System.Windows.Forms.Button();
            this.internalNoteLabel = new System.Windows.Forms.Label();
            this.srpLabel = new System.Windows.Forms.Label();
            this.internalNote = new System.Windows.Forms.Label();
            this.NumberMessagesSenderLabel = new System.Windows.Forms.Label();
            this.numberMessagesSender = new System.Windows.Forms.Label();
            this.srpWebBrowser = new System.Windows.Forms.WebBrowser();
            this.routingButton = new System.Windows.Forms.Button();
            this.finishMessageButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // createSmartResponseButton
            // 
            this.createSmartResponseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(69)))), ((int)(((byte)(167)))));
            this.createSmartResponseButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.createSmartResponseButton.FlatAppearance.BorderSize = 0;
            this.createSmartResponseButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(141)))), ((int)(((byte)(199)))));
            this.createSmartResponseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.createSmartResponseButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.createSmartResponseButton.ForeColor = System.Drawing.Color.White;
            this.createSmartResponseButton.Location = new System.Drawing.Point(10, 629);
            this.createSmartResponseButton.Name = "createSmartResponseButton";
            this.createSmartResponseButton.Size = new System.Drawing.Size(230, 37);
            this.createSmartResponseButton.TabIndex = 2;
            this.createSmartResponseButton.Text = "E-Mail beantworten";
            this.createSmartResponseButton.UseVisualStyleBackColor = false;
            this.createSmartResponseButton.Click += new System.EventHandler(this.consumeSmartResponse_Click);
            // 
            // exceptionLabel
            // 
            this.exceptionLabel.ForeColor = System.Drawing.Color.Black;
            this.exceptionLabel.Location = new System.Drawing.Point(8, 23);
            this.exceptionLabel.Name = "exceptionLabel";
            this.exceptionLabel.Size = new System.Drawing.Size(231, 103);
            this.exceptionLabel.TabIndex = 6;
            this.exceptionLabel.Visible = false;
            // 
            // respondWithSalutation
            // 
            this.respondWithSalutation.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.respondWithSalutation.Cursor = System.Windows.Forms.Cursors.Hand;
            this.respondWithSalutation.FlatAppearance.BorderSize = 0;
            this.respondWithSalutation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.respondWithSalutation.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(69)))), ((int)(((byte)(167)))));
            this.respondWithSalutation.Location = new System.Drawing.Point(11, 687);
            this.respondWithSalutation.Name = "respondWithSalutation";
            this.respondWithSalutation.Size = new System.Drawing.Size(229, 23);
            this.respondWithSalutation.TabIndex = 20;
            this.respondWithSalutation.Text = "Mit Anrede antworten";
            this.respondWithSalutation.UseVisualStyleBackColor = false;
            this.respondWithSalutation.Click += new System.EventHandler(this.respondWithSalutation_Click);
            // 
            // internalNoteLabel
            // 
            this.internalNoteLabel.AutoSize = true;
            this.internalNoteLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.internalNoteLabel.Location = new System.Drawing.Point(8, 118);
            this.internalNoteLabel.Name = "internalNoteLabel";
            this.internalNoteLabel.Size = new System.Drawing.Size(79, 15);
            this.internalNoteLabel.TabIndex = 21;
            this.internalNoteLabel.Text = "Interne Notiz:";
            // 
            // srpLabel
            // 
            this.srpLabel.AutoSize = true;
            this.srpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.srpLabel.Location = new System.Drawing.Point(8, 180);
            this.srpLabel.Name = "srpLabel";
            this.srpLabel.Size = new System.Drawing.Size(33, 15);
            this.srpLabel.TabIndex = 22;
            this.srpLabel.Text = "Text:";
            // 
            // internalNote
            // 
            this.internalNote.AutoSize = true;
            this.internalNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.internalNote.Location = new System.Drawing.Point(8, 150);
            this.internalNote.Name = "internalNote";
            this.internalNote.Size = new System.Drawing.Size(0, 15);
            this.internalNote.TabIndex = 23;
            // 
            // NumberMessagesSenderLabel
            // 
            this.NumberMessagesSenderLabel.AutoSize = true;
            this.NumberMessagesSenderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NumberMessagesSenderLabel.Location = new System.Drawing.Point(8, 150);
            this.NumberMessagesSenderLabel.Name = "NumberMessagesSenderLabel";
            this.NumberMessagesSenderLabel.Size = new System.Drawing.Size(153, 15);
            this.NumberMessagesSenderLabel.TabIndex = 24;
            this.NumberMessagesSenderLabel.Text = "Nachrichten von Absender:";
            // 
            // numberMessagesSender
            // 
            this.numberMessagesSender.AutoSize = true;
            this.numberMessagesSender.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numberMessagesSender.Location = new System.Drawing.Point(8, 165);
            this.numberMessagesSender.Name = "numberMessagesSender";
            this.numberMessagesSender.Size = new System.Drawing.Size(0, 15);
            this.numberMessagesSender.TabIndex = 25;
            // 
            // srpWebBrowser
            // 
            this.srpWebBrowser.Location = new System.Drawing.Point(0, 195);
            this.srpWebBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.srpWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.srpWebBrowser.Name = "srpWebBrowser";
            this.srpWebBrowser.Size = new System.Drawing.Size(253, 146);
            this.srpWebBrowser.TabIndex = 17;
            // 
            // routingButton
            // 
            this.routingButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.routingButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.routingButton.FlatAppearance.BorderSize = 0;
            this.routingButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.routingButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.routingButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(69)))), ((int)(((byte)(167)))));
            this.routingButton.Location = new System.Drawing.Point(11, 716);
            this.routingButton.Name = "routingButton";
            this.routingButton.Size = new System.Drawing.Size(229, 23);
            this.routingButton.TabIndex = 26;
            this.routingButton.Text = "E-Mail verschieben";
            this.routingButton.UseVisualStyleBackColor = false;
            this.routingButton.Click += new System.EventHandler(this.routingButton_Click);
            // 
            // finishMessageButton
            // 
            this.finishMessageButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.finishMessageButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.finishMessageButton.FlatAppearance.BorderSize = 0;
            this.finishMessageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.finishMessageButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.finishMessageButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(69)))), ((int)(((byte)(167)))));
            this.finishMessageButton.Location = new System.Drawing.Point(11, 746);
            this.finishMessageButton.Name = "finishMessageButton";
            this.finishMessageButton.Size = new System.Drawing.Size(229, 23);
            this.finishMessageButton.TabIndex = 27;
            this.finishMessageButton.Text = "E-Mail erledigt";
            this.finishMessageButton.UseVisualStyleBackColor = false;
            this.finishMessageButton.Click += new System.EventHandler(this.finishMessageButton_Click);
            // 
            // SmartResponseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.Controls.Add(this.finishMessageButton);
            this.Controls.Add(this.routingButton);
            this.Controls.Add(this.numberMessagesSender);
            this.Controls.Add(this.NumberMessagesSenderLabel);
            this.Controls.Add(this.internalNote);
            this.Controls.Add(this.srpLabel);
            this.Controls.Add(this.internalNoteLabel);
            this.Controls.Add(this.respondWithSalutation);
            this.Controls.Add(this.srpWebBrowser);
            this.Controls.Add(this.createSmartResponseButton);
            this.Controls.Add(this.exceptionLabel);
            this.Name = "SmartResponseControl";
            this.Size = new System.Drawing.Size(253, 789);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Designer-owned component container, disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button createSmartResponseButton;
        private Label exceptionLabel;
        private Button respondWithSalutation;
        private Label internalNoteLabel;
        private Label srpLabel;
        private Label internalNote;
        private Label NumberMessagesSenderLabel;
        private Label numberMessagesSender;
        private WebBrowser srpWebBrowser;
        private Button routingButton;
        private Button finishMessageButton;
    }
}
