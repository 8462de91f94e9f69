// Stand-in for Microsoft.Office.Interop.Outlook (Outlook's object model), which can't be had
// here. It keeps mailboxes, folders and mails in memory with only the members the add-in and its
// host call; Parent and GetProperty stay dynamic as in Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox = 0,
        olAdditionalExchangeMailbox = 1,
        olExchangePublicFolder = 2,
        olNotExchange = 3,
        olExchangeMailbox = 4
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16,
        olFolderRssFeeds = 25
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlSaveAsType
    {
        olMSG = 3,
        olMHTML = 10
    }

    public delegate void ApplicationEvents_11_AdvancedSearchCompleteEventHandler(Search SearchObject);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public class Application
    {
        private Explorer explorer;
        private Inspector inspector;

        public Application()
        {
            Session = new NameSpace(this);
            Inspectors = new Inspectors();
            explorer = new Explorer();
        }

        public NameSpace Session { get; }
        public Inspectors Inspectors { get; }
        public string Version { get; set; } = "16.0.0.0";

        public event ApplicationEvents_11_AdvancedSearchCompleteEventHandler AdvancedSearchComplete;

        public Explorer ActiveExplorer() => explorer;

        public Inspector ActiveInspector() => inspector;

        /// <summary>
        /// The type argument is ignored here and the one session is always returned, whereas
        /// Outlook documents "MAPI" as the only namespace type it supports.
        /// </summary>
        public NameSpace GetNamespace(string type) => Session;

        /// <summary>
        /// Counts the mails below the scope folder whose sender matches the filter's quoted value:
        /// by address for "fromemail", by name or body text for the "fromname ... OR ..." form.
        /// </summary>
        public Search AdvancedSearch(string Scope, string Filter, bool SearchSubFolders)
        {
            string scope = Scope.Trim('\'');
            // Only the first single-quoted value in the filter is used, with doubled quotes undone
            // and % wildcards trimmed. Any other DASL condition, property name or operator is not
            // evaluated, unlike Outlook, which applies the whole filter.
            Match quoted = Regex.Match(Filter, "'((?:[^']|'')*)'");
            string value = quoted.Success ? quoted.Groups[1].Value.Replace("''", "'").Trim('%') : "";
            bool byAddressOnly = !Filter.Contains("fromname");

            var folders = Session.Stores.Cast<Store>().SelectMany(store => store.allFolders())
                .Where(folder => folder.FolderPath == scope || (SearchSubFolders && folder.FolderPath.StartsWith(scope + @"\")));
            int count = folders.SelectMany(folder => folder.Items.Cast<MailItem>()).Count(mail =>
                string.Equals(mail.senderAddress(), value, StringComparison.OrdinalIgnoreCase)
                || (!byAddressOnly && mail.Sender != null && mail.Sender.Name == value)
                || (!byAddressOnly && (mail.HTMLBody ?? "").Contains(value)));

            // This search runs synchronously, and AdvancedSearchComplete fires before
            // AdvancedSearch returns. Outlook's AdvancedSearch instead returns at once and raises
            // the event later, when the search has finished.
            var search = new Search(new Results(count));
            AdvancedSearchComplete?.Invoke(search);
            return search;
        }

        internal void display(MailItem item)
        {
            inspector = new Inspector(this, item);
            Inspectors.raise(inspector);
        }

        internal void close(Inspector closed)
        {
            if (inspector == closed)
                inspector = null;
        }
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void raise(Inspector inspector) => NewInspector?.Invoke(inspector);
    }

    public class Inspector
    {
        private readonly Application application;

        internal Inspector(Application application, object item)
        {
            this.application = application;
            CurrentItem = item;
        }

        public object CurrentItem { get; }

        public void Close() => application.close(this);
    }

    public class Search
    {
        internal Search(Results results) => Results = results;

        public Results Results { get; }
    }

    public class Results
    {
        internal Results(int count) => Count = count;

        public int Count { get; }
    }

    public class NameSpace
    {
        internal NameSpace(Application application)
        {
            Application = application;
            Stores = new Stores(this);
        }

        public Application Application { get; }
        public Stores Stores { get; }
        public int SendAndReceiveCount { get; private set; }

        /// <summary>
        /// This only counts calls and ignores showProgressDialog. Nothing is sent or received,
        /// whereas Outlook starts a real send/receive of all accounts.
        /// </summary>
        public void SendAndReceive(bool showProgressDialog) => SendAndReceiveCount++;
    }

    public class Stores : IEnumerable
    {
        private readonly NameSpace session;
        private readonly List<Store> stores = new List<Store>();

        internal Stores(NameSpace session) => this.session = session;

        public int Count => stores.Count;

        public Store Add(Store store)
        {
            store.Session = session;
            stores.Add(store);
            return store;
        }

        public IEnumerator GetEnumerator() => stores.GetEnumerator();
    }

    public class Store
    {
        private readonly Folder root;
        private readonly Dictionary<OlDefaultFolders, Folder> defaultFolders = new Dictionary<OlDefaultFolders, Folder>();

        /// <summary>
        /// A mailbox gets Outlook's default folders; a public folder store has only its root.
        /// </summary>
        public Store(string displayName, OlExchangeStoreType exchangeStoreType)
        {
            DisplayName = displayName;
            ExchangeStoreType = exchangeStoreType;
            root = new Folder(displayName, this, null);
            // A mailbox here gets only these five default folders, with no Calendar, Contacts and
            // the like. GetDefaultFolder therefore throws for any other kind, including
            // olFolderRssFeeds, where Outlook would return that folder.
            if (exchangeStoreType != OlExchangeStoreType.olExchangePublicFolder)
            {
                defaultFolders[OlDefaultFolders.olFolderInbox] = root.Folders.Add("Inbox");
                defaultFolders[OlDefaultFolders.olFolderDrafts] = root.Folders.Add("Drafts");
                defaultFolders[OlDefaultFolders.olFolderOutbox] = root.Folders.Add("Outbox");
                defaultFolders[OlDefaultFolders.olFolderSentMail] = root.Folders.Add("Sent Items");
                defaultFolders[OlDefaultFolders.olFolderDeletedItems] = root.Folders.Add("Deleted Items");
            }
        }

        public string DisplayName { get; }
        public OlExchangeStoreType ExchangeStoreType { get; }
        public NameSpace Session { get; internal set; }
        public Categories Categories { get; } = new Categories();

        public MAPIFolder GetRootFolder() => root;

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            if (defaultFolders.TryGetValue(folder, out Folder found))
                return found;
            throw new COMException("The store has no folder of type " + folder, unchecked((int)0x8004010F));
        }

        internal IEnumerable<Folder> allFolders()
        {
            IEnumerable<Folder> below(Folder folder) =>
                new[] { folder }.Concat(folder.Folders.Cast<Folder>().SelectMany(below));
            return below(root);
        }
    }

    public class Categories : IEnumerable
    {
        private readonly List<Category> categories = new List<Category>();

        public int Count => categories.Count;

        public Category Add(string Name)
        {
            var category = new Category { Name = Name };
            categories.Add(category);
            return category;
        }

        public IEnumerator GetEnumerator() => categories.GetEnumerator();
    }

    public class Category
    {
        public string Name { get; set; }
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string FolderPath { get; }
        Store Store { get; }
        dynamic Parent { get; }
        Folders Folders { get; }
        Items Items { get; }
    }

    public class Folder : MAPIFolder
    {
        private readonly Folder parentFolder;

        internal Folder(string name, Store store, Folder parentFolder)
        {
            Name = name;
            Store = store;
            this.parentFolder = parentFolder;
            Folders = new Folders(this);
        }

        public string Name { get; }
        public Store Store { get; }
        public Folders Folders { get; }
        public Items Items { get; } = new Items();

        /// <summary>
        /// "\\Store\Inbox\Sub", as Outlook writes it.
        /// </summary>
        public string FolderPath => parentFolder == null ? @"\\" + Name : parentFolder.FolderPath + @"\" + Name;

        /// <summary>
        /// The parent folder, or for a store's root folder the NameSpace.
        /// </summary>
        public dynamic Parent => parentFolder != null ? (object)parentFolder : Store.Session;
    }

    public class Folders : IEnumerable
    {
        private readonly Folder owner;
        private readonly List<Folder> folders = new List<Folder>();

        internal Folders(Folder owner) => this.owner = owner;

        public int Count => folders.Count;

        public Folder Add(string Name)
        {
            var folder = new Folder(Name, owner.Store, owner);
            folders.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator() => folders.GetEnumerator();
    }

    public class Items : IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count => items.Count;

        internal void add(object item)
        {
            items.Add(item);
            ItemAdd?.Invoke(item);
        }

        internal void remove(object item) => items.Remove(item);

        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
    }

    public class AddressEntry
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// As in Outlook, reading a property that the item does not have is an error.
        /// </summary>
        public dynamic GetProperty(string SchemaName) =>
            properties.TryGetValue(SchemaName, out object value) ? value
                : throw new COMException("The item has no property " + SchemaName);

        internal object find(string SchemaName) => properties.TryGetValue(SchemaName, out object value) ? value : null;

        public void SetProperty(string SchemaName, object Value) => properties[SchemaName] = Value;
    }

    public class Recipient
    {
        internal const string SmtpAddressTag = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";

        public Recipient(string address, OlMailRecipientType type)
        {
            Address = address;
            Type = (int)type;
            PropertyAccessor.SetProperty(SmtpAddressTag, address);
        }

        public string Address { get; }
        public int Type { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> recipients = new List<Recipient>();

        public int Count => recipients.Count;

        public Recipient Add(string Name)
        {
            var recipient = new Recipient(Name, OlMailRecipientType.olTo);
            recipients.Add(recipient);
            return recipient;
        }

        internal void set(OlMailRecipientType type, string addresses)
        {
            recipients.RemoveAll(recipient => recipient.Type == (int)type);
            foreach (var address in (addresses ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                recipients.Add(new Recipient(address.Trim(), type));
        }

        internal string get(OlMailRecipientType type) =>
            string.Join("; ", recipients.Where(recipient => recipient.Type == (int)type).Select(recipient => recipient.Address));

        public IEnumerator GetEnumerator() => recipients.GetEnumerator();
    }

    public class Attachment
    {
        internal Attachment(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; }
        public byte[] Content { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> attachments = new List<Attachment>();

        public int Count => attachments.Count;

        /// <summary>
        /// Reads the file at once, as Outlook copies it into the item.
        /// </summary>
        public Attachment Add(object Source)
        {
            var attachment = new Attachment(Path.GetFileName((string)Source), File.ReadAllBytes((string)Source));
            attachments.Add(attachment);
            return attachment;
        }

        internal void copyTo(Attachments target) => target.attachments.AddRange(attachments);

        public IEnumerator GetEnumerator() => attachments.GetEnumerator();
    }

    public class MailItem
    {
        public const string MessageIdTag = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
        public const string InReplyToTag = "http://schemas.microsoft.com/mapi/proptag/0x1042001F";
        public const string SenderSmtpTag = "http://schemas.microsoft.com/mapi/proptag/0x5D01001F";

        private object parent;

        public string Subject { get; set; }
        public AddressEntry Sender { get; set; }
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessor();
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();
        public string HTMLBody { get; set; } = "<html><body></body></html>";
        public DateTime ReceivedTime { get; set; } = DateTime.Now;
        public string EntryID { get; } = Guid.NewGuid().ToString("N");
        public bool UnRead { get; set; } = true;
        public bool Displayed { get; private set; }
        public dynamic Parent => parent;

        public string To
        {
            get => Recipients.get(OlMailRecipientType.olTo);
            set => Recipients.set(OlMailRecipientType.olTo, value);
        }

        public string CC
        {
            get => Recipients.get(OlMailRecipientType.olCC);
            set => Recipients.set(OlMailRecipientType.olCC, value);
        }

        public string BCC
        {
            get => Recipients.get(OlMailRecipientType.olBCC);
            set => Recipients.set(OlMailRecipientType.olBCC, value);
        }

        internal string senderAddress() =>
            (string)PropertyAccessor.find(SenderSmtpTag) ?? Sender?.Address;

        private Application application() => (parent as Folder)?.Store.Session?.Application;

        /// <summary>
        /// An unsent answer addressed back to the sender, quoting this mail's body.
        /// </summary>
        public MailItem Reply()
        {
            MailItem reply = answer("RE: ");
            reply.To = senderAddress();
            return reply;
        }

        /// <summary>
        /// An unsent copy without recipients, carrying this mail's attachments.
        /// </summary>
        public MailItem Forward()
        {
            MailItem forward = answer("FW: ");
            Attachments.copyTo(forward.Attachments);
            return forward;
        }

        private MailItem answer(string prefix)
        {
            var answer = new MailItem { Subject = prefix + Subject, UnRead = false };
            answer.PropertyAccessor.SetProperty(InReplyToTag, PropertyAccessor.find(MessageIdTag));
            string quoted = Regex.Replace(HTMLBody ?? "", "(?is)^.*?<body[^>]*>|</body>.*$", "");
            answer.HTMLBody = "<html><body><hr><blockquote>" + quoted + "</blockquote></body></html>";
            var parentFolder = parent as Folder;
            if (parentFolder != null)
                answer.parent = parentFolder.Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            return answer;
        }

        /// <summary>
        /// Opens the item in an inspector, which becomes the active one and raises NewInspector.
        /// </summary>
        public void Display(object Modal = null)
        {
            // Modal is ignored and Display returns at once. Outlook instead blocks until a modal
            // inspector is closed.
            Displayed = true;
            application()?.display(this);
        }

        public void SaveAs(string Path, object Type = null)
        {
            // Type is ignored, and the file holds only a plain text header block followed by the
            // HTML body. Outlook would write a real MSG or MHTML file.
            File.WriteAllText(Path, "Subject: " + Subject + "\r\nFrom: " + senderAddress() + "\r\nTo: " + To
                + "\r\nContent-Type: text/html\r\n\r\n" + HTMLBody);
        }

        /// <summary>
        /// Moves the mail to its store's Deleted Items folder.
        /// </summary>
        public void Delete()
        {
            Move(((Folder)parent).Store.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems));
        }

        public object Move(MAPIFolder DestFldr)
        {
            (parent as Folder)?.Items.remove(this);
            parent = DestFldr;
            DestFldr.Items.add(this);
            return this;
        }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public int Count => items.Count;

        /// <summary>
        /// One-based, as in Outlook.
        /// </summary>
        public object this[int index] => items[index - 1];

        internal void add(object item) => items.Add(item);

        internal void clear() => items.Clear();

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Explorer
    {
        public MAPIFolder CurrentFolder { get; set; }
        public Selection Selection { get; } = new Selection();
        public int Height { get; set; } = 900;
        public CommandBars CommandBars { get; } = new CommandBars();
        public object ActiveInlineResponse { get; set; }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;

        public void AddToSelection(object Item)
        {
            Selection.add(Item);
            SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            Selection.clear();
            SelectionChange?.Invoke();
        }
    }
}
