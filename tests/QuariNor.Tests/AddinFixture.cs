using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using QuariNor.Properties;
using Xunit;
using Application = Microsoft.Office.Interop.Outlook.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuariNor.Tests
{
    /// <summary>
    /// The stand-in server, started once on a free port; what it logs is kept for the tests to read.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();
        private int firstLine;

        public StandInServer()
        {
            int port = FreePort();
            BaseUrl = "http://localhost:" + port + "/";

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "QuariNor.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string server = Directory.GetFiles(Path.Combine(root, "stubs", "LorlerixServer", "bin"), "LorlerixServer.dll", SearchOption.AllDirectories).First();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + server + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(server)
            });
            process.OutputDataReceived += (sender, e) => { lock (lines) lines.Add(e.Data ?? ""); };
            process.BeginOutputReadLine();
            if (!SpinWait.SpinUntil(() => Saw("listening"), 30000))
                throw new InvalidOperationException("The stand-in server did not start");
        }

        public string BaseUrl { get; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Whether a line logged since the last Forget holds the fragment.
        /// </summary>
        public bool Saw(string fragment)
        {
            lock (lines) return lines.Skip(firstLine).Any(line => line.Contains(fragment));
        }

        public void Forget()
        {
            lock (lines) firstLine = lines.Count;
        }

        /// <summary>
        /// An API key as the settings pane gets it: log in, then ask for one model's key.
        /// </summary>
        public string ApiKey(string categoryModelId)
        {
            using (var client = new HttpClient())
            {
                string login = client.PostAsync(BaseUrl + "connect/login", new StringContent("{\"username\":\"test\",\"password\":\"test\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
                var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "connect/accessToken");
                request.Headers.Add("Access-Token", Newtonsoft.Json.Linq.JObject.Parse(login)["value"].ToString());
                request.Content = new StringContent("{\"categoryModelId\":\"" + categoryModelId + "\"}", Encoding.UTF8, "application/json");
                return Newtonsoft.Json.Linq.JObject.Parse(client.SendAsync(request).Result.Content.ReadAsStringAsync().Result)["access_token"].ToString();
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
        }
    }

    [CollectionDefinition("addin")]
    public class AddinCollection : ICollectionFixture<StandInServer>
    {
    }

    /// <summary>
    /// The add-in started on the host example's sample session, as Outlook starts it.
    /// </summary>
    public class Harness
    {
        public const string Mailbox = "service@quarinor.example";

        public Application Outlook;
        public LorlerixOutlookAddon Addon;
        public Ribbon Ribbon;
        public SmartResponseControl Pane;
        public MAPIFolder Inbox;

        /// <summary>
        /// Starts with the stored settings given, or with the sample mailbox linked to a model.
        /// </summary>
        public static Harness Start(StandInServer server, string storedSettings = null, string baseUrl = null)
        {
            Settings.Default.lorlerixBaseUrl = baseUrl ?? server.BaseUrl;
            Settings.Default.callUpgrade = false;
            Settings.Default.accountWhiteList = "[]";
            Settings.Default.lorlerixConnectionParameters = storedSettings ?? "{\"lorlerixSettings\":[{\"accountName\":\"" + Mailbox
                + "\",\"categoryModelId\":\"kundenservice\",\"apiToken\":\"" + server.ApiKey("kundenservice")
                + "\",\"searchIsActivated\":true,\"routingIsActivated\":true,\"finishMessageButton\":true}]}";
            Settings.Default.Save();
            server.Forget();

            var harness = new Harness { Outlook = QuariNorHost.Program.SampleSession() };
            harness.Inbox = harness.Outlook.ActiveExplorer().CurrentFolder;
            harness.Addon = new LorlerixOutlookAddon(harness.Outlook);
            harness.Ribbon = (Ribbon)harness.Addon.CreateRibbonExtensibilityObject();
            harness.Addon.LorlerixOutlookAddon_Startup(harness.Outlook, EventArgs.Empty);
            harness.Pane = (SmartResponseControl)harness.Addon.CustomTaskPanes[0].Control;
            harness.Pane.CreateControl();
            return harness;
        }

        public MailItem Mail(string subjectStart) =>
            Inbox.Items.Cast<MailItem>().First(mail => mail.Subject.StartsWith(subjectStart));

        public void Select(params object[] items)
        {
            Explorer explorer = Outlook.ActiveExplorer();
            explorer.ClearSelection();
            foreach (object item in items)
                explorer.AddToSelection(item);
        }

        /// <summary>
        /// Selects the mail and waits until the pane shows its proposals.
        /// </summary>
        public void Show(MailItem mail)
        {
            Select(mail);
            Pump(() => Find<ComboBox>("classItems").Visible, "the pane to show the proposals");
        }

        /// <summary>
        /// Opens a reply to the mail and waits until the Compose ribbon has loaded its proposals.
        /// </summary>
        public void OpenReply(string subjectStart)
        {
            Mail(subjectStart).Reply().Display();
            Pump(() => Ribbon.getMenuIsEnabled(null), "the draft's proposals");
        }

        public T Find<T>(string name) where T : System.Windows.Forms.Control =>
            (T)Pane.Controls.Find(name, true).First();

        public string Error => Find<Label>("exceptionLabel").Visible ? Find<Label>("exceptionLabel").Text : null;

        /// <summary>
        /// The pane's control for a field, found by the field id it carries as tag.
        /// </summary>
        public System.Windows.Forms.Control Field(string fieldId) =>
            Pane.Controls.Cast<System.Windows.Forms.Control>().First(control => fieldId.Equals(control.Tag));

        public ToolStripItem Action(string text) =>
            Find<MenuStrip>("userActionsMenu").Items.Cast<ToolStripMenuItem>().First().DropDownItems.Cast<ToolStripItem>().First(item => item.Text == text);

        public MailItem Draft => Outlook.ActiveInspector()?.CurrentItem as MailItem;

        /// <summary>
        /// Runs the message loop until done holds, as the add-in's awaits resume on it.
        /// </summary>
        public static void Pump(Func<bool> done, string what, int milliseconds = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "Timed out waiting for " + what);
        }

        /// <summary>
        /// Runs the message loop for a while, for what must not happen.
        /// </summary>
        public static void Idle(int milliseconds = 500)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next modal dialog from inside its own message loop; answer returns false
        /// for a dialog it does not handle.
        /// </summary>
        public static void AnswerDialog(Func<Form, bool> answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Modal && form.Visible && answer(form))
                    {
                        timer.Stop();
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Fills the input dialog's text boxes by field id and confirms it.
        /// </summary>
        public static void FillFields(Dictionary<string, string> values, List<string> asked = null) => AnswerDialog(form =>
        {
            if (form.Controls.Find("confirm", false).Length == 0)
                return false;
            foreach (TextBox box in form.Controls.OfType<TextBox>())
            {
                asked?.Add((string)box.Tag);
                if (values.TryGetValue((string)box.Tag, out string value))
                    box.Text = value;
            }
            ((Button)form.Controls["confirm"]).PerformClick();
            return true;
        });

        public static void CloseMessageBox(List<string> shown = null) => AnswerDialog(form =>
        {
            if (form.Controls.Find("confirm", false).Length > 0)
                return false;
            shown?.Add(form.GetType().Name);
            form.Close();
            return true;
        });
    }

    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, string tag = null)
        {
            Id = id;
            Tag = tag;
        }

        public string Id { get; }
        public string Tag { get; }
    }
}
