/*
 * Builds the settings panel and moves it through two views. On construction it lists the accounts
 * that already have persisted settings and, when login is enabled, adds username and password
 * inputs. A successful login gets an access token and the available scopes, removes the overview
 * and login controls, and adds one form for each Outlook store or public folder whose name passes
 * the whitelist. Each form has a category model dropdown and two checkboxes, prefilled from stored
 * settings. Each form also adds a handler to the one shared save button, which saves or removes
 * that form's setting when clicked. Controls are placed by pixel offsets that each builder adds up
 * from a running startTop value.
 */
using log4net;
using Microsoft.Office.Interop.Outlook;
using QuariNor.form;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Newtonsoft.Json;
using QuariNor.entity;

namespace QuariNor
{
    /// <summary>
    /// Holds the services passed to the constructor and the two control lists that let the login
    /// step replace one view with the next. A single save button is shared by every account form
    /// built after login.
    /// </summary>
    class SettingsControl : UserControl
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IContainer components;
        private Button saveSettingsButton;
        private Button loadSettingsButton;
        public bool isConfigured { get; set; } = true;

        private HttpClient httpClient;
        private LorlerixSettingsPersister lorlerixSettingsPersister;
        private Application application;
        private Translation translation;
        private OutlookTheme outlookTheme;

        /// <summary>
        /// Username and password labels, text boxes and the login button added by loginInputs;
        /// addSettingForAccounts removes all of them once login succeeds.
        /// </summary>
        private List<Control> registeredLoginInputs = new List<Control>();
        /// <summary>
        /// Heading, account and hint labels from initializeComponent, removed by the login handler
        /// before the account forms are built. The version label is not in this list, so it stays
        /// visible in both views.
        /// </summary>
        private List<Control> registeredOverviewInputs = new List<Control>();

        public SettingsControl(Microsoft.Office.Interop.Outlook.Application application, LorlerixSettingsPersister lorlerixSettingsPersister, HttpClient httpClient, Translation translation)
        {
            // The dependencies and the theme must be set before initializeComponent runs, because
            // it reads the persister, the translation and the theme colours while building
            // controls.
            this.lorlerixSettingsPersister = lorlerixSettingsPersister;
            this.httpClient = httpClient;
            this.application = application;
            this.translation = translation;
            this.outlookTheme = new OutlookTheme();
            initializeComponent(application);
        }

        /// <summary>
        /// Init settings form with settings
        /// </summary>
        /// <param name="application">The current Outlook application</param>
        private void initializeComponent(Microsoft.Office.Interop.Outlook.Application application)
        {
            // Paired with ResumeLayout and PerformLayout at the end, so the controls added while
            // building are laid out once rather than after each addition.
            this.SuspendLayout();

            this.BackColor = outlookTheme.backgroundColor;

            this.loadSettingsButton = new Button();
            this.loadSettingsButton.Cursor = Cursors.Hand;
            this.loadSettingsButton.BackColor = Color.FromArgb(32, 69, 167);
            this.loadSettingsButton.ForeColor = Color.White;
            this.loadSettingsButton.FlatStyle = FlatStyle.Flat;
            this.loadSettingsButton.FlatAppearance.BorderSize = 0;
            this.loadSettingsButton.Font = new Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.loadSettingsButton.Name = "loadSettingsButton";
            this.loadSettingsButton.Size = new Size(203, 37);
            this.loadSettingsButton.TabIndex = 999;
            this.loadSettingsButton.Text = translation.get(Translation.scLoad);
            this.loadSettingsButton.UseVisualStyleBackColor = false;

            // Created here but only positioned and added by addSettingForAccounts after login.
            // Every account form subscribes its own save handler to this one instance.
            this.saveSettingsButton = new Button();
            this.saveSettingsButton.Cursor = Cursors.Hand;
            this.saveSettingsButton.BackColor = Color.FromArgb(32, 69, 167);
            this.saveSettingsButton.ForeColor = Color.White;
            this.saveSettingsButton.FlatStyle = FlatStyle.Flat;
            this.saveSettingsButton.FlatAppearance.BorderSize = 0;
            this.saveSettingsButton.Font = new Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.saveSettingsButton.Name = "saveSettingsButton";
            this.saveSettingsButton.Size = new Size(203, 37);
            this.saveSettingsButton.TabIndex = 999;
            this.saveSettingsButton.Text = translation.get(Translation.scSave);
            this.saveSettingsButton.UseVisualStyleBackColor = false;
            saveSettingsButton.Enabled = true;

            // Added with Controls.Add and not registered in either list, so no later step removes
            // it.
            Label versionInformation = new Label();
            versionInformation.Text = "Lorlerix Version " + Properties.Settings.Default.lorlerixVersions;
            versionInformation.AutoSize = true;
            versionInformation.Location = new Point(23, 10);
            versionInformation.Size = new Size(210, 20);
            versionInformation.ForeColor = outlookTheme.textForeColor;
            this.Controls.Add(versionInformation);

            Label accountsLabel = new Label();
            accountsLabel.Text = translation.get(Translation.scConnectEmailBoxes);
            accountsLabel.AutoSize = true;
            accountsLabel.Location = new Point(23, 50);
            accountsLabel.Font = new Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            accountsLabel.ForeColor = outlookTheme.textForeColor;
            // Registered so the login handler can remove it when it switches to the account forms.
            ThreadHelperClass.AddControl(this, accountsLabel);
            this.registeredOverviewInputs.Add(accountsLabel);

            // Y position of the next account row. Each defined account adds 20, so two accounts
            // are drawn at 70 and 90 and leave the value at 110.
            int startTopAccounts = 70;

            var accounts = lorlerixSettingsPersister.lorlerixSettings.lorlerixSettings;
            bool noAccountsLinked = true;
            // Only accounts for which isDefined returns true are listed. noAccountsLinked stays
            // true when the list is empty or when no account qualifies.
            foreach (LorlerixSetting account in accounts)
            {
                if (account.isDefined())
                {
                    Label accountLabel = new Label();
                    accountLabel.Text = account.accountName;
                    accountLabel.AutoSize = true;
                    accountLabel.Location = new Point(23, startTopAccounts);
                    accountLabel.ForeColor = outlookTheme.textForeColor;
                    ThreadHelperClass.AddControl(this, accountLabel);
                    this.registeredOverviewInputs.Add(accountLabel);

                    startTopAccounts = startTopAccounts + 20;
                    noAccountsLinked = false;
                }
            }

            // When enableLogin is false, no login inputs are created, so this control never
            // reaches the account forms or shows the save button.
            if (Properties.Settings.Default.enableLogin)
            {
                // With no listed accounts the hint is placed at the current position. Otherwise a
                // reconnect hint follows after an extra gap.
                if (noAccountsLinked)
                {
                    Label noAccounts = new Label();
                    noAccounts.Text = translation.get(Translation.scAbsentAccountsLabel);
                    noAccounts.AutoSize = true;
                    noAccounts.Location = new Point(23, startTopAccounts);
                    noAccounts.ForeColor = outlookTheme.textForeColor;
                    ThreadHelperClass.AddControl(this, noAccounts);
                    this.registeredOverviewInputs.Add(noAccounts);
                }
                else
                {
                    // Leaves a 20-pixel gap between the last account and the reconnect hint. With
                    // two accounts the hint sits at 130.
                    startTopAccounts = startTopAccounts + 20;

                    Label reconnect = new Label();
                    reconnect.Text = translation.get(Translation.scReconnectLabel);
                    reconnect.AutoSize = true;
                    reconnect.Location = new Point(23, startTopAccounts);
                    reconnect.ForeColor = outlookTheme.textForeColor;
                    ThreadHelperClass.AddControl(this, reconnect);
                    this.registeredOverviewInputs.Add(reconnect);
                }

                // Login inputs begin 20 pixels below the last hint. A groupIndex of 10 gives the
                // username and password boxes tab indices 12 and 14.
                this.loginInputs(startTopAccounts + 20, 10);
            }

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "SettingControl";
            this.Size = new Size(253, 508);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Show login inputs seen by the accounts which are creating the addin.
        /// </summary>
        /// <param name="startTop">At which height should start the dynamically created input fields</param>
        /// <param name="groupIndex">The next free group index (to make the forms tabbable)</param>
        private void loginInputs(int startTop, int groupIndex)
        {
            // Row n is drawn at startTop + 20 * n. With startTop 150 the username label sits at
            // 170, its box at 190, the password label at 210 and its box at 230.
            int rowHeight = 20;
            int sizeLabelWidth = 92;
            int labelHeight = 13;
            int sizeTextBoxWidth = 210;
            int sizeTextBoxHeight = 20;

            Label usernameLabel = new Label();
            this.registeredLoginInputs.Add(usernameLabel);
            int usernameRow = 1;
            usernameLabel.Text = translation.get(Translation.scUsernameLabel);
            usernameLabel.AutoSize = true;
            usernameLabel.Location = new Point(20, startTop + (rowHeight * usernameRow));
            usernameLabel.Size = new Size(sizeLabelWidth, labelHeight);
            usernameLabel.ForeColor = outlookTheme.textForeColor;

            ColoredTextBox usernameTextBox = new ColoredTextBox();
            this.registeredLoginInputs.Add(usernameTextBox);
            int usernameTextBoxRow = 2;
            usernameTextBox.TabIndex = groupIndex + usernameTextBoxRow;
            usernameTextBox.Location = new Point(20, startTop + (rowHeight * usernameTextBoxRow));
            usernameTextBox.Size = new Size(sizeTextBoxWidth, sizeTextBoxHeight);
            // Prefills the box with the username saved by the last login that got a token.
            string loggedInUser = lorlerixSettingsPersister.loadLoggedInUser();
            usernameTextBox.Text = loggedInUser;
            usernameTextBox.ForeColor = outlookTheme.textForeColor;
            usernameTextBox.BorderColor = outlookTheme.borderColor;
            usernameTextBox.BackColor = outlookTheme.backgroundColor;

            Label passwordLabel = new Label();
            this.registeredLoginInputs.Add(passwordLabel);
            int passwordRow = 3;
            passwordLabel.Text = translation.get(Translation.scPasswordLabel);
            passwordLabel.AutoSize = true;
            passwordLabel.Location = new Point(20, startTop + (rowHeight * passwordRow));
            passwordLabel.Size = new Size(sizeLabelWidth, labelHeight);
            passwordLabel.ForeColor = outlookTheme.textForeColor;

            ColoredTextBox passwordTextBox = new ColoredTextBox();
            this.registeredLoginInputs.Add(passwordTextBox);
            int passwordTextBoxRow = 4;
            // The password always starts empty and is masked with asterisks.
            passwordTextBox.Text = "";
            passwordTextBox.PasswordChar = '*';
            passwordTextBox.TabIndex = groupIndex + passwordTextBoxRow;
            passwordTextBox.Location = new Point(20, startTop + (rowHeight * passwordTextBoxRow));
            passwordTextBox.Size = new Size(sizeTextBoxWidth, sizeTextBoxHeight);
            passwordTextBox.ForeColor = outlookTheme.textForeColor;
            passwordTextBox.BorderColor = outlookTheme.borderColor;
            passwordTextBox.BackColor = outlookTheme.backgroundColor;

            Button loginButton = new Button();
            this.registeredLoginInputs.Add(loginButton);
            int loginRow = 5;
            loginButton.Cursor = Cursors.Hand;
            loginButton.BackColor = Color.FromArgb(32, 69, 167);
            loginButton.ForeColor = Color.White;
            loginButton.FlatStyle = FlatStyle.Flat;
            loginButton.FlatAppearance.BorderSize = 0;
            loginButton.Font = new Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            loginButton.Name = "loginButton";
            loginButton.Size = new Size(203, 37);
            loginButton.TabIndex = 999;
            loginButton.Text = translation.get(Translation.scLoginButton);
            loginButton.UseVisualStyleBackColor = false;
            // Placed 30 pixels below row 5, at startTop + 130; with startTop 150 that is 280.
            loginButton.Location = new Point(20, startTop + rowHeight * loginRow + (rowHeight + 10));
            // Logs in with the typed credentials, then fetches the scopes that feed the account
            // forms, and only then swaps the views. An exception from any step restores the
            // cursor, logs the configured base URL and shows a failure message, so the login view
            // stays as it was.
            loginButton.Click += async (sender, e) =>
            {
                ThreadHelperClass.ChangeCursor(this, Cursors.WaitCursor);

                LoginBackgroundTask loginTask = new LoginBackgroundTask(httpClient);
                try
                {
                    AccessToken accessToken = await loginTask.login(new LoginRequest(usernameTextBox.Text, passwordTextBox.Text));
                    // Saved before the scopes request, so the username is kept for the next
                    // prefill even if fetching scopes fails.
                    lorlerixSettingsPersister.saveLoggedInUser(usernameTextBox.Text);

                    AvailableScopesBackgroundTask availableScopesTask = new AvailableScopesBackgroundTask(httpClient);
                    AvailableScopes availableScopes = await availableScopesTask.availableScopes(accessToken);

                    // Only the overview labels are removed here. The login controls are removed
                    // inside addSettingForAccounts.
                    foreach (Control loginInput in this.registeredOverviewInputs)
                    {
                        ThreadHelperClass.RemoveControl(this, loginInput);
                    }

                    // The same access token is passed on, because each form's save handler needs
                    // it to request an API key.
                    addSettingForAccounts(availableScopes, accessToken);

                    ThreadHelperClass.ChangeCursor(this, Cursors.Default);
                }
                catch (System.Exception ex)
                {
                    ThreadHelperClass.ChangeCursor(this, Cursors.Default);
                    LOGGER.Error("Could not log in to " + Properties.Settings.Default.lorlerixBaseUrl, ex);
                    MessageBox.Show(translation.get(Translation.scLoginNotSuccessful));
                }
            };

            // Added directly with Controls.Add, unlike the overview labels.
            this.Controls.Add(usernameLabel);
            this.Controls.Add(usernameTextBox);
            this.Controls.Add(passwordLabel);
            this.Controls.Add(passwordTextBox);
            this.Controls.Add(loginButton);
        }

        /// <summary>
        /// Collects the FolderPath of every folder under the store's root, parents before their
        /// children, then sorts the list. A COMException when a path is read leaves that path out
        /// but still descends into its subfolders.
        /// </summary>
        private List<string> getPublicFolders(Store store)
        {
            var allFolders = new List<string>();

            // Recursive local function that appends to the enclosing allFolders list.
            void addFolders(Folders folders)
            {
                foreach (Folder folder in folders)
                {
                    try
                    {
                        allFolders.Add(folder.FolderPath);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                    }
                    addFolders(folder.Folders);
                }
            }

            addFolders(store.GetRootFolder().Folders);
            // Compares paths with backslashes removed, so two folder paths order as if their
            // separators were not there.
            allFolders.Sort((accountName1, accountName2) => accountName1.Replace("\\", "").CompareTo(accountName2.Replace("\\", "")));
            return allFolders;
        }

        /// <summary>
        /// Builds one form for each store and public folder that passes the whitelist and stacks
        /// them downward by the height each form reports. It then places the shared save button
        /// below the last form.
        /// </summary>
        private void addSettingForAccounts(AvailableScopes availableScopes, AccessToken accessToken)
        {
            // Each form moves startTop by 170 and groupIndex by 10, so the third form starts at
            // 370 with groupIndex 30.
            int startTop = 30;
            int groupIndex = 10;

            LOGGER.Info("Start adding settings for accounts");

            // The whitelist is read from settings as a JSON array of strings, and duplicates
            // collapse in the set. An empty array means every store gets a form and public folders
            // are not scanned.
            HashSet<string> accountWhiteList = new HashSet<string>(JsonConvert.DeserializeObject<List<string>>(Properties.Settings.Default.accountWhiteList));
            LOGGER.Info("Permitted account names: " + string.Join(", ", accountWhiteList));

            // The login inputs are removed only here, after the scopes have loaded.
            foreach (Control input in this.registeredLoginInputs)
            {
                ThreadHelperClass.RemoveControl(this, input);
            }

            // Names that already have a public folder form, so a folder reached more than once
            // gets only one form.
            var blacklistAccount = new HashSet<string>();

            foreach (Store account in application.Session.Stores)
            {
                // A failure for one store is logged and the loop moves on to the next store. Forms
                // already added for earlier stores stay.
                try
                {
                    LOGGER.Info("Start adding account " + account.DisplayName);

                    bool isSelectedEmailBox;
                    // A store is selected when its display name ends with any whitelist entry. For
                    // example, a store named "Team Inbox" matches the entry "Inbox".
                    if (accountWhiteList.Count > 0)
                    {
                        isSelectedEmailBox = false;
                        foreach (string accountName in accountWhiteList)
                        {
                            if (account.DisplayName.EndsWith(accountName))
                            {
                                isSelectedEmailBox = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isSelectedEmailBox = true;
                    }

                    if (isSelectedEmailBox)
                    {
                        int accountHeight = addSettingForAccount(account.DisplayName, startTop, groupIndex, availableScopes, accessToken);
                        startTop += accountHeight;
                        groupIndex += 10;
                    }

                    // Public folders are scanned only when a whitelist is set and the store is an
                    // Exchange public folder store. Such a store can still have its own form if
                    // its name matched above.
                    if (accountWhiteList.Count > 0)
                    {
                        if (account.ExchangeStoreType.Equals(OlExchangeStoreType.olExchangePublicFolder))
                        {
                            foreach (string folder in getPublicFolders(account))
                            {
                                bool isSelectedFolder = false;

                                foreach (string accountName in accountWhiteList)
                                {
                                    // Folders match by the same suffix rule as stores.
                                    if (folder.EndsWith(accountName))
                                    {
                                        isSelectedFolder = true;
                                        break;
                                    }
                                }

                                if (isSelectedFolder)
                                {
                                    // Swaps the store's display name in the path for
                                    // LorlerixSettingsPersister.publicFolder and deletes any run
                                    // of three backslashes. The result is both the displayed name
                                    // and the key its setting is saved and loaded under.
                                    string accountFolder = folder.Replace(account.DisplayName, LorlerixSettingsPersister.publicFolder).Replace("\\\\\\", "");
                                    if (!blacklistAccount.Contains(accountFolder))
                                    {
                                        int folderHeight = addSettingForAccount(accountFolder, startTop, groupIndex, availableScopes, accessToken);
                                        startTop += folderHeight;
                                        groupIndex += 10;
                                        blacklistAccount.Add(accountFolder);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    LOGGER.Error("Could not load account.", e);
                }
            }

            // Subscribed after every form's save handler, so on a click it is invoked after each
            // of those handlers has been started.
            this.saveSettingsButton.Click += new EventHandler((sender, e) =>
            {
                MessageBox.Show(translation.get(Translation.scSavedSettings));
            });

            // The button goes 30 pixels below the end of the last form. With no forms it lands at
            // 60.
            startTop += 30;
            this.saveSettingsButton.Location = new Point(23, startTop);
            ThreadHelperClass.AddControl(this, saveSettingsButton);
        }

        /// <summary>
        /// Adds one form for a store or folder name at startTop, prefills it from the setting
        /// persisted under that name, and subscribes a save handler for it. It always returns 170,
        /// even when building fails and nothing is added.
        /// </summary>
        private int addSettingForAccount(string account, int startTop, int groupIndex, AvailableScopes availableScopes, AccessToken accessToken)
        {
            LOGGER.Info("Start adding setting for account " + account);
            try
            {
                // Label rows use startTop + 20 * row. The checkboxes use row - 2 and row - 4 plus
                // 10, so with startTop 30 the rows are 50, 70, 90, the dropdown 110, routing 160
                // and finish directory 180. The last checkbox ends at startTop + 170, which
                // matches the returned height.
                int rowHeight = 20;
                int sizeLabelWidth = 92;
                int labelHeight = 13;
                int sizeTextBoxWidth = 210;
                int sizeTextBoxHeight = 20;

                Label accountLabel = new Label();
                int accountLabelRow = 1;
                accountLabel.Text = translation.get(Translation.scAccountLabel);
                accountLabel.AutoSize = true;
                accountLabel.Location = new Point(20, startTop + (rowHeight * accountLabelRow));
                accountLabel.Size = new Size(sizeLabelWidth, labelHeight);
                accountLabel.ForeColor = outlookTheme.textForeColor;

                Label accountNameLabel = new Label();
                int accountNameRow = 2;
                accountNameLabel.Text = account;
                accountNameLabel.AutoSize = true;
                accountNameLabel.Location = new Point(20, startTop + (rowHeight * accountNameRow));
                accountNameLabel.Size = new Size(sizeLabelWidth, labelHeight);
                accountNameLabel.Font = new Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
                accountNameLabel.ForeColor = outlookTheme.textForeColor;

                Label categoryModelLabel = new Label();
                int categoryModelRow = 3;
                categoryModelLabel.Text = translation.get(Translation.scCategoryModelLabels);
                categoryModelLabel.AutoSize = true;
                categoryModelLabel.Location = new Point(20, startTop + (rowHeight * categoryModelRow));
                categoryModelLabel.Size = new Size(sizeLabelWidth, labelHeight);
                categoryModelLabel.ForeColor = outlookTheme.textForeColor;

                ColoredComboBox categoryModels = new ColoredComboBox();
                // The same array fills the dropdown and is scanned for preselection, so a position
                // in it equals the dropdown index.
                CategoryModel[] lorlerixCategoryModels = availableScopes.categoryModels.ToArray();
                categoryModels.Items.AddRange(lorlerixCategoryModels);
                int categoryModelBoxRow = 4;
                // Tab indices run groupIndex + 4, + 9 and + 12. With groupIndex 10 that gives 14,
                // 19 and 22, below the next form's 24.
                categoryModels.TabIndex = groupIndex + categoryModelBoxRow;
                categoryModels.Location = new Point(20, startTop + (rowHeight * categoryModelBoxRow));
                categoryModels.Size = new Size(sizeTextBoxWidth, sizeTextBoxHeight);
                categoryModels.ForeColor = outlookTheme.textForeColor;
                categoryModels.BackColor = outlookTheme.backgroundColor;
                categoryModels.BorderColor = outlookTheme.borderColor;
                categoryModels.ButtonColor = outlookTheme.buttonColor;

                Label routingIsActivatedLabel = new Label();
                int routingRow = 8;
                routingIsActivatedLabel.Text = translation.get(Translation.scRoutingIsActivatedLabel);
                routingIsActivatedLabel.AutoSize = true;
                routingIsActivatedLabel.Location = new Point(20, startTop + (rowHeight * (routingRow - 2)) + 10);
                routingIsActivatedLabel.Size = new Size(200, labelHeight);
                routingIsActivatedLabel.ForeColor = outlookTheme.textForeColor;

                CheckBox routingIsActivated = new CheckBox();
                int routingCheckboxRow = 9;
                routingIsActivated.TabIndex = groupIndex + routingCheckboxRow;
                routingIsActivated.Location = new Point(220, startTop + (rowHeight * (routingRow - 2)) + 10);
                routingIsActivated.Size = new Size(sizeTextBoxWidth, sizeTextBoxHeight);
                routingIsActivated.ForeColor = outlookTheme.textForeColor;
                routingIsActivated.BackColor = outlookTheme.backgroundColor;

                Label finishMessageDirectoryLabel = new Label();
                int finishDirectoryRow = 11;
                finishMessageDirectoryLabel.Text = translation.get(Translation.scFinishMessageDirectoryLabel);
                finishMessageDirectoryLabel.AutoSize = true;
                finishMessageDirectoryLabel.Location = new Point(20, startTop + (rowHeight * (finishDirectoryRow - 4)) + 10);
                finishMessageDirectoryLabel.Size = new Size(200, labelHeight);
                finishMessageDirectoryLabel.ForeColor = outlookTheme.textForeColor;

                CheckBox finishMessageDirectory = new CheckBox();
                int finishDirectoryCheckboxRow = 12;
                finishMessageDirectory.TabIndex = groupIndex + finishDirectoryCheckboxRow;
                finishMessageDirectory.Location = new Point(220, startTop + (rowHeight * (finishDirectoryRow - 4)) + 10);
                finishMessageDirectory.Size = new Size(sizeTextBoxWidth, sizeTextBoxHeight);
                finishMessageDirectory.ForeColor = outlookTheme.textForeColor;
                finishMessageDirectory.BackColor = outlookTheme.backgroundColor;

                // Looked up by the displayed name, the same key the save handler writes under.
                LorlerixSetting existingLorlerixSetting = lorlerixSettingsPersister.loadLorlerixSettings(account);

                if (existingLorlerixSetting != null)
                {
                    // Selects the first model whose id equals the stored one. If none matches, the
                    // dropdown stays unselected, and a later save removes the setting for this
                    // name.
                    int i = -1;
                    foreach (CategoryModel categoryModel in lorlerixCategoryModels)
                    {
                        ++i;
                        if (categoryModel.categoryModelId.Equals(existingLorlerixSetting.categoryModelId))
                        {
                            categoryModels.SelectedIndex = i;
                            break;
                        }
                    }
                    routingIsActivated.Checked = existingLorlerixSetting.routingIsActivated;
                    finishMessageDirectory.Checked = existingLorlerixSetting.finishMessageDirectory;
                }

                // Each form adds its own handler to the shared button, so one click saves or
                // removes every form's setting separately. A failure in one form logs and shows
                // its own message without stopping the other handlers.
                this.saveSettingsButton.Click += async (sender, e) =>
                {
                    ThreadHelperClass.ChangeCursor(this, Cursors.WaitCursor);
                    try
                    {
                        // An empty selection removes the stored setting for this name instead of
                        // saving one.
                        if (categoryModels.SelectedIndex != -1)
                        {
                            CategoryModel selectedCategoryModel = categoryModels.SelectedItem as CategoryModel;
                            RetrieveApiKeyBackgroundTask retrieveApiKeyBackgroundTask = new RetrieveApiKeyBackgroundTask(httpClient);
                            // A new API key is requested for the chosen model on every save, and
                            // its access_token is what gets stored.
                            ApiKey apiKey = await retrieveApiKeyBackgroundTask.connect(selectedCategoryModel, accessToken);

                            LorlerixSetting lorlerixSetting = new LorlerixSetting();
                            // The label text is used as the key, so it matches the name the form
                            // was loaded with.
                            lorlerixSetting.accountName = accountNameLabel.Text;
                            lorlerixSetting.apiToken = apiKey.access_token;
                            lorlerixSetting.categoryModelId = selectedCategoryModel.categoryModelId;
                            // Search is always switched on for a saved setting. Only routing and
                            // the finish directory come from the checkboxes.
                            lorlerixSetting.searchIsActivated = true;
                            lorlerixSetting.routingIsActivated = routingIsActivated.Checked;
                            lorlerixSetting.finishMessageDirectory = finishMessageDirectory.Checked;
                            lorlerixSettingsPersister.saveLorlerixSetting(lorlerixSetting);
                        }
                        else
                        {
                            lorlerixSettingsPersister.removeLorlerixSetting(accountNameLabel.Text);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LOGGER.Error("Could not save settings", ex);
                        MessageBox.Show(translation.get(Translation.scSaveNotSuccessful));
                    }
                    // Restores the cursor after both a successful save and a caught failure.
                    ThreadHelperClass.ChangeCursor(this, Cursors.Default);
                };

                // Added only after the handler is subscribed and the prefill is done, so an
                // exception before this point adds none of the form's controls.
                ThreadHelperClass.AddControl(this, accountLabel);
                ThreadHelperClass.AddControl(this, accountNameLabel);
                ThreadHelperClass.AddControl(this, categoryModelLabel);
                ThreadHelperClass.AddControl(this, categoryModels);
                ThreadHelperClass.AddControl(this, routingIsActivatedLabel);
                ThreadHelperClass.AddControl(this, routingIsActivated);
                ThreadHelperClass.AddControl(this, finishMessageDirectoryLabel);
                ThreadHelperClass.AddControl(this, finishMessageDirectory);
            }
            catch (System.Exception e)
            {
                LOGGER.Error("Could not load settings for account " + account, e);
            }

            // A fixed height, so the caller spaces forms evenly whether or not this one was built.
            return 170;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
