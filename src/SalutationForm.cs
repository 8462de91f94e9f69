/*
 * Shows a fixed-size dialog in which the user edits the salutation text and picks one of four
 * proposal languages. On confirm, it adds the edited salutation to the message as a metadata field
 * named "salutation". It then posts the message with the chosen iso code through
 * PostLanguageBackgroundTask and passes the returned proposals to the pane's
 * updateSmartResponseProposals. A request failure is logged and handed to the pane's
 * exceptionHandling. The dialog then closes with OK either way. Cancel and Escape close it without
 * sending anything.
 */
using QuariNor.entity;
using QuariNor.form;
using System;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;

namespace QuariNor
{
    /// <summary>
    /// Lets the user change a message's salutation and proposal language. OK sends both to the
    /// service and hands its answer to the pane; cancel sends nothing.
    /// </summary>
    public class SalutationForm : Form
    {
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private EmailMessage emailMessage;
        private SmartResponseControl smartResponseControl;
        private LorlerixSetting lorlerixSetting;
        private HttpClient httpClient;
        private ColoredTextBox salutationTextBox;
        private ColoredComboBox languageComboBox;
        private Button confirm;

        public SalutationForm(EmailMessage emailMessage, Language language, string salutationBodyText, SmartResponseControl smartResponseControl, LorlerixSetting lorlerixSetting, HttpClient httpClient, Translation translation)
        {
            this.emailMessage = emailMessage;
            this.smartResponseControl = smartResponseControl;
            this.lorlerixSetting = lorlerixSetting;
            this.httpClient = httpClient;
            OutlookTheme outlookTheme = new OutlookTheme();

            this.Text = translation.get(Translation.srSalutationLanguage);
            this.BackColor = outlookTheme.backgroundColor;
            // The controls inside are 420 wide at x 19, so each side keeps a margin of about 20 in
            // the 460-wide client area. The two buttons split that width: 19 to 224 and 234 to
            // 439, with a gap of 10.
            this.ClientSize = new Size(460, 250);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;

            salutationTextBox = new ColoredTextBox();
            salutationTextBox.Name = "salutationTextBox";
            salutationTextBox.Multiline = true;
            salutationTextBox.Location = new Point(19, 19);
            salutationTextBox.Size = new Size(420, 80);
            salutationTextBox.Text = salutationBodyText;
            salutationTextBox.BorderColor = outlookTheme.borderColor;
            salutationTextBox.BackColor = outlookTheme.backgroundColor;
            salutationTextBox.ForeColor = outlookTheme.textForeColor;

            Label languageLabel = new Label();
            languageLabel.AutoSize = true;
            languageLabel.Location = new Point(19, 110);
            languageLabel.Text = translation.get(Translation.rLanguage) + ":";
            languageLabel.ForeColor = outlookTheme.textForeColor;

            languageComboBox = new ColoredComboBox();
            languageComboBox.Name = "languageComboBox";
            languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            languageComboBox.Location = new Point(19, 130);
            languageComboBox.Size = new Size(420, 23);
            languageComboBox.BorderColor = outlookTheme.borderColor;
            languageComboBox.ButtonColor = outlookTheme.buttonColor;
            languageComboBox.BackColor = outlookTheme.backgroundColor;
            languageComboBox.ForeColor = outlookTheme.textForeColor;
            // The list holds these four codes in this order, so index 0 is DE.
            Language[] languages = new[] { "DE", "EN", "FR", "IT" }.Select(iso => Language.fromIso(iso, translation)).ToArray();
            languageComboBox.Items.AddRange(languages);
            // FindIndex returns -1 when the message's language is not among the four. Math.Max
            // turns that into 0. For example, an iso of "ES" preselects DE.
            languageComboBox.SelectedIndex = Math.Max(0, Array.FindIndex(languages, choice => choice.iso == language.iso));

            confirm = new Button();
            confirm.Name = "confirm";
            confirm.Text = translation.get(Translation.fieldInputFormConfirm);
            confirm.Location = new Point(19, 175);
            confirm.Size = new Size(205, 30);
            confirm.BackColor = Color.FromArgb(32, 69, 167);
            confirm.ForeColor = Color.White;
            confirm.FlatStyle = FlatStyle.Flat;
            // confirm has no DialogResult of its own, so clicking it does not close the form at
            // once. Closing waits for confirm_Click to finish its request.
            confirm.Click += confirm_Click;

            Button cancel = new Button();
            cancel.Name = "cancel";
            cancel.Text = translation.get(Translation.fieldInputFormCancel);
            cancel.Location = new Point(234, 175);
            cancel.Size = new Size(205, 30);
            cancel.BackColor = Color.FromArgb(214, 225, 255);
            cancel.ForeColor = Color.FromArgb(32, 69, 167);
            cancel.FlatStyle = FlatStyle.Flat;
            // A button with DialogResult Cancel closes the modal form by itself, and confirm_Click
            // never runs.
            cancel.DialogResult = DialogResult.Cancel;

            // This makes Escape act like the cancel button.
            this.CancelButton = cancel;
            this.Controls.Add(salutationTextBox);
            this.Controls.Add(languageLabel);
            this.Controls.Add(languageComboBox);
            this.Controls.Add(confirm);
            this.Controls.Add(cancel);
        }

        private async void confirm_Click(object sender, EventArgs e)
        {
            // The button stays disabled while the request is pending, so a second click cannot add
            // another salutation field and send again.
            confirm.Enabled = false;
            try
            {
                PostLanguageCommand postLanguageCommand = new PostLanguageCommand();
                // The list is DropDownList and an index is always set in the constructor, so
                // SelectedItem holds one of the four Language objects.
                postLanguageCommand.language = ((Language)languageComboBox.SelectedItem).iso;
                // The salutation travels as metadata on the message object this form was given.
                emailMessage.metadataFields.Add(new MetadataField("salutation", salutationTextBox.Text));
                postLanguageCommand.message = emailMessage;

                // In a WinForms click handler, the code after await resumes on the UI thread, so
                // the pane can update its controls here.
                SmartResponseProposals result = await new PostLanguageBackgroundTask(lorlerixSetting, httpClient).RunAsync(postLanguageCommand);
                smartResponseControl.updateSmartResponseProposals(result);
            }
            catch (Exception ex)
            {
                // Any exception, whether from the request or from the service's error status, ends
                // here and goes to the pane for display.
                LOGGER.Error("Could not change salutation and language", ex);
                smartResponseControl.exceptionHandling(ex);
            }
            // Setting DialogResult closes the modal form. This happens both after success and
            // after a handled failure.
            this.DialogResult = DialogResult.OK;
        }
    }
}
