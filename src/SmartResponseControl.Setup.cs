/*
 * Builds the proposals pane. It stores the services it receives, adds the actions menu and the
 * topic and proposal combo boxes, colors them with the Outlook theme, and then subscribes to
 * Outlook events. Those events are selection changes in the explorer active at construction,
 * completion of advanced searches, and items arriving in every store's Deleted Items folder, whose
 * mail items go to deleteMessage. Controls are created and themed before any handler is attached.
 * The file also inserts HTML into a mail item's body right after its body tag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using QuariNor.entity;
using QuariNor.form;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace QuariNor
{
    public partial class SmartResponseControl
    {
        /// <summary>
        /// The steps run in order: fields first, then controls, then theme, then event
        /// subscriptions. Each later step reads what an earlier one set.
        /// </summary>
        public SmartResponseControl(Application application, LorlerixSettingsPersister lorlerixSettingsPersister, Translation translation, HttpClient httpClient)
        {
            this.application = application;
            this.lorlerixSettingsPersister = lorlerixSettingsPersister;
            this.translation = translation;
            this.httpClient = httpClient;
            // Only the explorer active at construction is kept. Its SelectionChange is the only
            // selection event this pane hears.
            this.activeExplorer = application.ActiveExplorer();
            this.outlookStoreNames = new List<string>();
            this.outlookTheme = new OutlookTheme();
            // A CSS block with the theme's text and background colors. ColorTranslator.ToHtml
            // gives either a "#RRGGBB" value or a known color name.
            this.style = "<style>body { font-family: 'Microsoft Sans Serif', sans-serif; font-size: 9pt; color: "
                + ColorTranslator.ToHtml(outlookTheme.textForeColor) + "; background-color: "
                + ColorTranslator.ToHtml(outlookTheme.backgroundColor) + "; }</style>";

            InitializeComponent();
            // adjustPositions and distance scale by CurrentAutoScaleDimensions / 96, a DPI ratio.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            initializeClassificationControls();
            applyTheme();

            activeExplorer.SelectionChange += selectionChange;
            application.AdvancedSearchComplete += Application_AdvancedSearchComplete;
            // classItems only exists after initializeClassificationControls, so this subscription
            // has to follow that call.
            classItems.SelectedIndexChanged += goldStandardClassification_Click;
            Resize += adjustWidth;
            Resize += adjustPositions;

            // Every store in the session is visited once, at construction. Stores added later get
            // no handler.
            foreach (Store store in application.Session.Stores)
            {
                try
                {
                    store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems).Items.ItemAdd += item =>
                    {
                        // Only mail items are passed on. Other item types landing in Deleted Items
                        // are ignored.
                        if (item is MailItem)
                        {
                            deleteMessage(item as MailItem);
                        }
                    };
                }
                catch (COMException)
                {
                    /* A store without a Deleted Items folder, such as a public folder store */
                }
            }

            // These three calls run only after every handler above is attached.
            updateSmartResponseVisibility(false, null);
            getAllStoreNames();
            syncCategories();
        }

        /// <summary>
        /// The actions menu and the topic and proposal choices above the preview.
        /// </summary>
        private void initializeClassificationControls()
        {
            // The menu is docked to the top. The labels and combo boxes below it use fixed
            // positions starting at y 27, just under it.
            this.userActionsMenu = new MenuStrip();
            this.userActionsMenu.Dock = DockStyle.Top;
            this.userActionsMenu.Name = "userActionsMenu";

            this.classItemsLabel = new Label();
            this.classItemsLabel.AutoSize = true;
            this.classItemsLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);
            this.classItemsLabel.Location = new Point(8, 27);
            this.classItemsLabel.Name = "classItemsLabel";
            this.classItemsLabel.Text = "Thema:";

            this.classItems = new ColoredComboBox();
            this.classItems.DropDownStyle = ComboBoxStyle.DropDownList;
            this.classItems.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);
            this.classItems.Location = new Point(8, 41);
            this.classItems.Name = "classItems";
            this.classItems.Size = new Size(230, 23);

            this.smartResponseLabel = new Label();
            this.smartResponseLabel.AutoSize = true;
            this.smartResponseLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);
            this.smartResponseLabel.Location = new Point(8, 63);
            this.smartResponseLabel.Name = "smartResponseLabel";
            this.smartResponseLabel.Text = "Antwortvorschlag:";

            this.smartResponseItems = new ColoredComboBox();
            this.smartResponseItems.DropDownStyle = ComboBoxStyle.DropDownList;
            this.smartResponseItems.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular);
            this.smartResponseItems.Location = new Point(8, 83);
            this.smartResponseItems.Name = "smartResponseItems";
            this.smartResponseItems.Size = new Size(230, 23);

            this.Controls.Add(this.classItemsLabel);
            this.Controls.Add(this.classItems);
            this.Controls.Add(this.smartResponseLabel);
            this.Controls.Add(this.smartResponseItems);
            this.Controls.Add(this.userActionsMenu);
        }

        private void applyTheme()
        {
            this.BackColor = outlookTheme.backgroundColor;
            this.userActionsMenu.BackColor = outlookTheme.backgroundColor;
            // Only labels that sit directly in this control's Controls collection get the text
            // color. Labels nested inside other containers keep theirs.
            foreach (Control control in this.Controls)
            {
                if (control is Label)
                {
                    control.ForeColor = outlookTheme.textForeColor;
                }
            }
            this.exceptionLabel.ForeColor = outlookTheme.warnColor;
            // Both combo boxes come from initializeClassificationControls, so applyTheme must run
            // after it.
            foreach (ColoredComboBox comboBox in new[] { classItems, smartResponseItems })
            {
                comboBox.BackColor = outlookTheme.backgroundColor;
                comboBox.ForeColor = outlookTheme.textForeColor;
                comboBox.BorderColor = outlookTheme.borderColor;
                comboBox.ButtonColor = outlookTheme.buttonColor;
            }
        }

        /// <summary>
        /// Writes the html at the top of the answer's body, above the quoted message.
        /// </summary>
        private void writeSmartResponseToBody(string html, MailItem mailItem, bool isSmartResponse)
        {
            // A null HTMLBody counts as empty, so the insert goes at position 0.
            string body = mailItem.HTMLBody ?? "";
            // bodyStart returns the index just after the first body tag. For example, for
            // "<html><body>Hi" the match starts at 6 and is 6 long, so the HTML goes in at 12,
            // before "Hi". Without a body tag it goes at 0.
            mailItem.HTMLBody = body.Insert(Ribbon.bodyStart(body), html);
        }
    }
}
