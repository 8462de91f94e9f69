/*
 * Builds a dialog with one labelled input per available field, pre-filled from existing metadata,
 * and hands back what the user entered. InitializeComponent walks availableFields in order,
 * calling comboBox for "StringArray" fields and textBox for the rest. Each of those returns the
 * next vertical slot, so the rows stack down the form. The inputs they create are kept in
 * textBoxControls and comboBoxControls; confirm_Click reads them into newMetadataFields, which
 * getNewMetadataFields filters. The constructor must store its arguments before calling
 * InitializeComponent, because the layout reads them.
 */
using QuariNor.entity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace QuariNor.form {

    internal class FieldInputForm : Form {

        private IContainer components;
        private Button confirm;
        private Button cancel;
        private List<AvailableField> availableFields;
        private List<MetadataField> metadataFields;
        private Translation translation;
        private OutlookTheme outlookTheme;
        /// <summary>
        /// Pixel height of one layout unit; startIndex values are in these units, so a row at
        /// startIndex 1 puts its label at y=30 and its input at y=(int)(1.7*30)=51.
        /// </summary>
        private int heightSpace = 30;
        private int controlWidth = 440;
        private List<Control> textBoxControls = new List<Control>();
        private List<Control> comboBoxControls = new List<Control>();
        private List<MetadataField> newMetadataFields = new List<MetadataField>();

        public FieldInputForm(List<AvailableField> availableFields, List<MetadataField> metadataFields, Translation translation, OutlookTheme outlookTheme) {
            this.availableFields = availableFields;
            this.metadataFields = metadataFields;
            this.translation = translation;
            this.outlookTheme = outlookTheme;
            InitializeComponent();
        }

        /// <summary>
        /// Adds a label and text box at startIndex and returns startIndex+1.7 (1 → 2.7), or returns
        /// startIndex unchanged and adds nothing when the id ends in "_selected". Such ids hold a
        /// combo field's chosen value and are read by comboBox instead.
        /// </summary>
        private double textBox(AvailableField field, int tabIndex, double startIndex) {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(19, (int)(heightSpace * startIndex));
            label.Size = new Size(controlWidth, 20);
            if (field.fieldNameLabel.Length > 0) {
                label.Text = field.fieldNameLabel + ":";
            }
            else {
                label.Text = field.fieldNameId + ":";
            }
            label.Name = "label_" + field.fieldNameId;
            label.TextAlign = ContentAlignment.TopRight;
            label.ForeColor = outlookTheme.textForeColor;

            ColoredTextBox textBox = new ColoredTextBox();
            textBox.Location = new Point(19, (int)(heightSpace * (startIndex + 0.7)));
            textBox.Name = "textBox_" + field.fieldNameId;
            textBox.Size = new Size(controlWidth, 20);
            textBox.TabIndex = tabIndex;
            textBox.Tag = field.fieldNameId;
            textBox.BackColor = outlookTheme.backgroundColor;
            textBox.ForeColor = outlookTheme.textForeColor;
            textBox.BorderColor = outlookTheme.borderColor;
            // Takes the first metadata entry with this id; with none the value is null and the box
            // starts empty.
            string metadataFieldValue = metadataFields.Where(metadataField => metadataField.metadataFieldId.Equals(field.fieldNameId)).Select(metadataField => metadataField.metadataValue).FirstOrDefault();
            textBox.Text = metadataFieldValue;

            if (!field.fieldNameId.EndsWith("_selected")) {
                Controls.Add(label);
                Controls.Add(textBox);
                textBoxControls.Add(textBox);
                return startIndex + 1.7;
            }
            return startIndex;
        }

        /// <summary>
        /// Options are every metadata value stored under this field's id, sorted. The selection
        /// comes from the value stored under id+"_selected". With no options nothing is added and
        /// the position does not advance.
        /// </summary>
        private double comboBox(AvailableField field, int tabIndex, double startIndex) {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(19, (int)(heightSpace * startIndex));
            label.Size = new Size(controlWidth, 20);
            if (field.fieldNameLabel.Length > 0) {
                label.Text = field.fieldNameLabel + ":";
            }
            else {
                label.Text = field.fieldNameId + ":";
            }
            label.Name = "label_" + field.fieldNameId;
            label.TextAlign = ContentAlignment.TopRight;
            label.ForeColor = outlookTheme.textForeColor;

            ColoredComboBox comboBox = new ColoredComboBox();
            comboBox.Location = new Point(19, (int)(heightSpace * (startIndex + 0.7)));
            comboBox.Name = "textBox_" + field.fieldNameId;
            comboBox.Size = new Size(controlWidth, 20);
            comboBox.TabIndex = tabIndex;
            comboBox.FormattingEnabled = true;
            // Tagging with the "_selected" id makes confirm_Click report the chosen value under
            // the selection id rather than the option-list id.
            comboBox.Tag = field.fieldNameId + "_selected";
            comboBox.BackColor = outlookTheme.backgroundColor;
            comboBox.ForeColor = outlookTheme.textForeColor;
            comboBox.ButtonColor = outlookTheme.buttonColor;
            comboBox.BorderColor = outlookTheme.borderColor;
            comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            comboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            List<string> metadataFieldValues = metadataFields.Where(metadataField => metadataField.metadataFieldId.Equals(field.fieldNameId)).Select(metadataField => metadataField.metadataValue).OrderBy(metadataFieldValue => metadataFieldValue).ToList();
            comboBox.Items.AddRange(metadataFieldValues.ToArray());
            if (comboBox.Items.Count > 0) {
                string metadataFieldSelectedValue = metadataFields.Where(metadataField => metadataField.metadataFieldId.Equals(comboBox.Tag.ToString())).Select(metadataField => metadataField.metadataValue).FirstOrDefault();
                int index = metadataFieldValues.IndexOf(metadataFieldSelectedValue);
                // Falls back to the first item when the stored selection is missing or not among
                // the options.
                comboBox.SelectedIndex = 0;
                if (index != -1) {
                    comboBox.SelectedIndex = index;
                }
                Controls.Add(label);
                Controls.Add(comboBox);
                comboBoxControls.Add(comboBox);
                return startIndex + 1.7;
            }
            return startIndex;
        }

        /// <summary>
        /// tabIndex advances even for skipped fields, so tab numbers can have gaps. Height example
        /// with two shown fields: 1 → 2.7 → 4.4, confirm at 5.4 (y=162), cancel at 6.4 (y=192), +5
        /// gives 11.4, truncated to 11 before multiplying, so 330 px.
        /// </summary>
        private void InitializeComponent() {
            confirm = new System.Windows.Forms.Button() {
                Cursor = Cursors.Hand,
                BackColor = System.Drawing.Color.FromArgb(32, 69, 167),
                ForeColor = Color.White,
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular),
                FlatAppearance =
                {
                    BorderSize = 0
                },
                UseVisualStyleBackColor = false,
                Name = "confirm",
            };
            cancel = new System.Windows.Forms.Button() {
                Cursor = Cursors.Hand,
                BackColor = System.Drawing.Color.FromArgb(214, 225, 255),
                ForeColor = Color.FromArgb(32, 69, 167),
                FlatStyle = System.Windows.Forms.FlatStyle.Flat,
                FlatAppearance =
                {
                    BorderSize = 0
                },
                Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular),
                UseVisualStyleBackColor = false,
                Name = "cancel",
            };
            this.SuspendLayout();
            int tabIndex = 1;
            double startIndex = 1;
            BackColor = outlookTheme.backgroundColor;
            foreach (AvailableField field in availableFields) {
                if (field.fieldType.Equals("StringArray")) {
                    startIndex = comboBox(field, tabIndex, startIndex);
                    tabIndex += 1;
                }
                else {
                    startIndex = textBox(field, tabIndex, startIndex);
                    tabIndex += 1;
                }
            }
            startIndex += 1;
            confirm.Location = new Point(19, (int)(heightSpace * startIndex));
            confirm.Name = "confirm";
            confirm.Size = new Size(controlWidth, 23);
            confirm.TabIndex = tabIndex;
            confirm.Text = translation.get(Translation.fieldInputFormConfirm);
            confirm.UseVisualStyleBackColor = true;
            confirm.Click += new EventHandler(confirm_Click);
            confirm.DialogResult = DialogResult.OK;
            tabIndex += 1;
            startIndex += 1;
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(19, (int)(heightSpace * startIndex));
            cancel.Name = "cancel";
            cancel.Size = new Size(controlWidth, 23);
            cancel.TabIndex = tabIndex;
            cancel.Text = translation.get(Translation.fieldInputFormCancel);
            cancel.UseVisualStyleBackColor = true;
            cancel.Click += new EventHandler(cancel_Click);
            cancel.DialogResult = DialogResult.Cancel;
            startIndex += 5;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancel;
            this.Width = 500;
            this.Height = (int)startIndex * heightSpace;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = confirm;
            CancelButton = cancel;
            this.AutoScroll = true;
            this.Controls.Add(cancel);
            this.Controls.Add(confirm);
            this.Name = "InputFieldForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = translation.get(Translation.fieldInputFormTitle);
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs on confirm before the OK result closes the dialog. It records each input's current
        /// Text under its Tag id.
        /// </summary>
        private void confirm_Click(object sender, EventArgs e) {
            IEnumerable<MetadataField> metadataFieldsFromTextBox = textBoxControls.Select(fieldTextBox => new MetadataField() { metadataFieldId = (string)fieldTextBox.Tag, metadataValue = fieldTextBox.Text });
            IEnumerable<MetadataField> metadataFieldsFromComboBox = comboBoxControls.Select(fieldComboBox => new MetadataField() { metadataFieldId = (string)fieldComboBox.Tag, metadataValue = fieldComboBox.Text });
            newMetadataFields = metadataFieldsFromTextBox.Union(metadataFieldsFromComboBox).ToList();
        }

        /// <summary>
        /// Closing is handled by the button's DialogResult, so the handler needs no body.
        /// </summary>
        private void cancel_Click(object sender, EventArgs e) { }

        /// <summary>
        /// Drops entries whose value is blank after trimming. If confirm was never clicked, the
        /// list stays empty.
        /// </summary>
        public List<MetadataField> getNewMetadataFields() {
            return newMetadataFields.Where(field => field.metadataValue.Trim().Length > 0).ToList();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
