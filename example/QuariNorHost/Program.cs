// The host example, which stands in for Outlook: it builds an in-memory Outlook session from the
// stand-in library, loads the add-in as Outlook would, and shows the Explorer with its ribbon, the
// mails of the current folder and the add-in's task panes. A displayed mail opens a compose window
// with the Compose ribbon.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using QuariNor;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace QuariNorHost
{
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs its UI thread to be a single-threaded apartment, which this
        /// attribute on Main sets.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            Application outlook = SampleSession();
            var addon = new LorlerixOutlookAddon(outlook);
            // The ribbon object is taken before Startup runs and handed to every RibbonView, so
            // the Explorer and each compose window call back into the same instance.
            IRibbonExtensibility ribbon = addon.CreateRibbonExtensibilityObject();
            // Startup runs before the form is built because ExplorerForm reads
            // addon.CustomTaskPanes only once, in its constructor, so a pane registered later
            // would get no VisibleChanged handler.
            addon.LorlerixOutlookAddon_Startup(outlook, EventArgs.Empty);
            System.Windows.Forms.Application.Run(new ExplorerForm(outlook, addon, ribbon));
        }

        /// <summary>
        /// A mailbox whose Inbox holds mails from different senders, one with an attachment, with
        /// an "Erledigt" folder and a folder named like a topic, and a second mailbox to route to.
        /// </summary>
        public static Application SampleSession()
        {
            var outlook = new Application();
            Store mailbox = outlook.Session.Stores.Add(new Store("service@quarinor.example", OlExchangeStoreType.olPrimaryExchangeMailbox));
            outlook.Session.Stores.Add(new Store("vertrieb@quarinor.example", OlExchangeStoreType.olAdditionalExchangeMailbox));
            MAPIFolder inbox = mailbox.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            inbox.Folders.Add("Erledigt");
            inbox.Folders.Add("Rechnung");

            // Mails one and three share a sender, and only the third carries an attachment.
            Receive(inbox, "<order-1@kunde.example>", "Max Muster", "max@kunde.example", "Wo bleibt meine Bestellung 100234?",
                "<p>Hallo,</p><p>ich habe am Montag bestellt, Bestellnummer 100234, Kundennummer 4711. Wann kommt die Lieferung?</p>");
            Receive(inbox, "<invoice-1@firma.example>", "Erika Beispiel", "erika@firma.example", "Rechnung fehlt",
                "<p>Guten Tag,</p><p>uns fehlt die Rechnung zu unserer Zahlung vom 3. Mai.</p>");
            Receive(inbox, "<complaint-1@kunde.example>", "Max Muster", "max@kunde.example", "Toaster defekt",
                "<p>Der gelieferte Toaster ist defekt, Foto anbei.</p>", "foto.txt");
            Receive(inbox, "<hello-1@other.example>", "Jonas Fremd", "jonas@other.example", "Frage",
                "<p>Haben Sie auch samstags geöffnet?</p>");
            // ExplorerForm selects this folder with First, which throws when no listed folder
            // matches, so the current folder must be set here.
            outlook.ActiveExplorer().CurrentFolder = inbox;
            return outlook;
        }

        /// <summary>
        /// Builds the mail in memory, stamps its message id and sender SMTP address through
        /// PropertyAccessor, and moves it into the folder only after every property is set.
        /// </summary>
        public static MailItem Receive(MAPIFolder folder, string messageId, string name, string address, string subject, string body, string attachment = null)
        {
            var mail = new MailItem { Subject = subject, Sender = new AddressEntry { Name = name, Address = address }, HTMLBody = "<html><body>" + body + "</body></html>" };
            mail.PropertyAccessor.SetProperty(MailItem.MessageIdTag, messageId);
            mail.PropertyAccessor.SetProperty(MailItem.SenderSmtpTag, address);
            // The recipient is the display name of the store that owns the target folder, so the
            // mail reads as addressed to the mailbox it lands in.
            mail.To = ((Store)folder.Store).DisplayName;
            if (attachment != null)
            {
                // The attachment is a real file in the temp folder under the given name, and a
                // later run with the same name overwrites it.
                string path = Path.Combine(Path.GetTempPath(), attachment);
                File.WriteAllText(path, "Anhang von " + name);
                mail.Attachments.Add(path);
            }
            mail.Move(folder);
            return mail;
        }
    }

    /// <summary>
    /// Outlook's main window: ribbon, folder choice, the folder's mails and the visible task panes.
    /// </summary>
    public class ExplorerForm : Form
    {
        private readonly Application outlook;
        private readonly ComboBox folders = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        /// <summary>
        /// MultiExtended lets several mails be selected at once; delete handles them all, while
        /// reply acts only on a single selection.
        /// </summary>
        private readonly ListBox mails = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };
        private readonly FlowLayoutPanel panes = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 560, AutoScroll = true, WrapContents = false };

        public ExplorerForm(Application outlook, LorlerixOutlookAddon addon, IRibbonExtensibility ribbon)
        {
            this.outlook = outlook;
            Text = "Outlook (stand-in) - QuariNor";
            Size = new Size(1100, 850);
            Explorer explorer = outlook.ActiveExplorer();

            var reply = new Button { Text = "Antworten", Dock = DockStyle.Top, Height = 30 };
            // Outlook collections are 1-based, so Selection[1] is the only item; with none or
            // several selected, or with a non-mail item, the expression is null and nothing is
            // displayed.
            reply.Click += (sender, e) => (explorer.Selection.Count == 1 ? explorer.Selection[1] as MailItem : null)?.Reply().Display();
            var compose = new Button { Text = "Neue E-Mail", Dock = DockStyle.Top, Height = 30 };
            compose.Click += (sender, e) =>
            {
                var mail = new MailItem();
                // The new mail goes into the Drafts folder of the store that holds the current
                // folder before it is displayed.
                mail.Move(explorer.CurrentFolder.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
                mail.Display();
            };
            var delete = new Button { Text = "Löschen", Dock = DockStyle.Top, Height = 30 };
            delete.Click += (sender, e) =>
            {
                // ToList copies the selection before any Delete, so deleting cannot change the
                // collection being enumerated; OfType skips selected items that are not mails.
                foreach (MailItem mail in explorer.Selection.Cast<object>().OfType<MailItem>().ToList())
                    mail.Delete();
            };

            // Each store's tree is added depth first, each parent before its children, with four
            // more spaces of indent per level.
            foreach (Store store in outlook.Session.Stores)
                addFolders(store.GetRootFolder(), "");
            // The initial folder is selected before SelectedIndexChanged is wired, so this
            // assignment does not run the handler.
            folders.SelectedItem = folders.Items.Cast<FolderChoice>().First(choice => choice.Folder == explorer.CurrentFolder);
            folders.SelectedIndexChanged += (sender, e) =>
            {
                explorer.CurrentFolder = ((FolderChoice)folders.SelectedItem).Folder;
                showMails();
            };
            mails.SelectedIndexChanged += (sender, e) =>
            {
                explorer.ClearSelection();
                foreach (MailView view in mails.SelectedItems)
                    explorer.AddToSelection(view.Mail);
            };
            // A Windows Forms timer ticks on the UI thread; once a second it picks up changes to
            // the folder's items, and it skips while the list has focus because a rebuild would
            // drop the user's selection.
            var refresh = new Timer { Interval = 1000 };
            refresh.Tick += (sender, e) => { if (!mails.Focused) showMails(); };
            refresh.Start();

            for (int i = 0; i < addon.CustomTaskPanes.Count; i++)
            {
                var pane = addon.CustomTaskPanes[i];
                // A fixed height of 1100 is taller than the form, so the scrolling strip shows
                // each pane whole.
                pane.Control.Height = 1100;
                pane.VisibleChanged += (sender, e) => showPanes(addon);
            }
            // Each new inspector opens its own ComposeForm owned by this form, sharing the same
            // ribbon object.
            outlook.Inspectors.NewInspector += inspector => new ComposeForm(inspector, ribbon).Show(this);

            // Docked controls are laid out from the last added to the first, so the Fill controls
            // go in first: the folder box sits at the top above the three buttons, and the ribbon
            // sits above both the list and the pane strip.
            var list = new Panel { Dock = DockStyle.Fill };
            list.Controls.Add(mails);
            list.Controls.Add(delete);
            list.Controls.Add(reply);
            list.Controls.Add(compose);
            list.Controls.Add(folders);
            Controls.Add(list);
            Controls.Add(panes);
            Controls.Add(new RibbonView(ribbon, "Microsoft.Outlook.Explorer"));
            showMails();
        }

        private void addFolders(MAPIFolder folder, string indent)
        {
            folders.Items.Add(new FolderChoice(folder, indent));
            foreach (MAPIFolder child in folder.Folders)
                addFolders(child, indent + "    ");
        }

        /// <summary>
        /// Lists the current folder's mails again when they changed, keeping the selection.
        /// </summary>
        private void showMails()
        {
            var current = outlook.ActiveExplorer().CurrentFolder.Items.Cast<object>().ToList();
            // The folder's items are compared by reference and in order with the listed mails;
            // only a difference clears and rebuilds the list, which also drops the selection.
            if (current.SequenceEqual(mails.Items.Cast<MailView>().Select(view => view.Mail)))
                return;
            mails.Items.Clear();
            foreach (object item in current)
                mails.Items.Add(new MailView(item as MailItem));
        }

        private void showPanes(LorlerixOutlookAddon addon)
        {
            // The strip is emptied and refilled in pane order with only the visible panes.
            panes.Controls.Clear();
            for (int i = 0; i < addon.CustomTaskPanes.Count; i++)
                if (addon.CustomTaskPanes[i].Visible)
                    panes.Controls.Add(addon.CustomTaskPanes[i].Control);
        }

        private class FolderChoice
        {
            public FolderChoice(MAPIFolder folder, string indent)
            {
                Folder = folder;
                Text = indent + folder.Name;
            }

            public MAPIFolder Folder { get; }
            public string Text { get; }
            public override string ToString() => Text;
        }

        private class MailView
        {
            public MailView(MailItem mail) => Mail = mail;

            public MailItem Mail { get; }
            /// <summary>
            /// An unread mail gets a dot and any other mail gets three spaces, so the senders line
            /// up; a missing sender leaves the name empty.
            /// </summary>
            public override string ToString() => (Mail.UnRead ? "● " : "   ") + Mail.Sender?.Name + " - " + Mail.Subject;
        }
    }

    /// <summary>
    /// A compose window: the Compose ribbon, recipients, attachments and the HTML body.
    /// </summary>
    public class ComposeForm : Form
    {
        public ComposeForm(Inspector inspector, IRibbonExtensibility ribbon)
        {
            // The inspector must hold a MailItem; the cast throws on any other item.
            var mail = (MailItem)inspector.CurrentItem;
            Text = "Nachricht - " + mail.Subject;
            Size = new Size(800, 600);
            var header = new Label { Dock = DockStyle.Top, Height = 100, Padding = new Padding(6) };
            // Mono's WebBrowser renders nothing on Debian, so the body is shown as its HTML.
            var body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Name = "body" };
            string shown = null;
            // The timer polls every half second to pick up changes made to the mail after the
            // window opened, and it rewrites the header and body only when the concatenated state
            // string differs from the last one shown.
            var refresh = new Timer { Interval = 500 };
            refresh.Tick += (sender, e) =>
            {
                string state = mail.To + mail.CC + mail.BCC + mail.Attachments.Count + mail.HTMLBody;
                if (state == shown)
                    return;
                shown = state;
                header.Text = "An: " + mail.To + "\nCC: " + mail.CC + "\nBCC: " + mail.BCC + "\nBetreff: " + mail.Subject
                    + "\nAnhänge: " + string.Join(", ", mail.Attachments.Cast<Microsoft.Office.Interop.Outlook.Attachment>().Select(attachment => attachment.FileName));
                body.Text = mail.HTMLBody;
            };
            refresh.Start();
            // Closing the window stops its timer and closes the inspector it was opened for.
            FormClosed += (sender, e) =>
            {
                refresh.Stop();
                inspector.Close();
            };
            // The ribbon is added last and docks on top, the header sits below it, and the body
            // fills the rest.
            Controls.Add(body);
            Controls.Add(header);
            Controls.Add(new RibbonView(ribbon, "Microsoft.Outlook.Mail.Compose"));
        }
    }
}
