/*
 * Fixtures shared by the tests: a fresh settings folder for each test instance, local HTTP servers
 * whose pages and hit counts a test controls, recorded Kernel events, and helpers that work forms
 * and their message boxes. Tests run one at a time because the environment variable,
 * Application.OpenForms and the server's log files are shared by the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SiteWatcher.Tests
{
    /// <summary>Points %AppData% at a new temporary folder holding the data folder LocalDB writes into.</summary>
    public abstract class TempAppData
    {
        protected readonly string AppData;
        protected readonly string DataFolder;

        protected TempAppData()
        {
            AppData = Path.Combine(Path.GetTempPath(), "sw-test-" + Guid.NewGuid().ToString("N"));
            DataFolder = Path.Combine(AppData, "Reasonable AntiPhishing");
            Directory.CreateDirectory(DataFolder);
            // On Unix, .NET takes the ApplicationData folder from XDG_CONFIG_HOME, so this points
            // that folder at the temporary one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }
    }

    /// <summary>Serves fixed pages on a free loopback port and counts the requests for each path.</summary>
    public sealed class TestPages : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> pages = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, int> Hits = new Dictionary<string, int>();
        public readonly string Root;

        public TestPages()
        {
            // Binding port 0 lets the system choose a free port; the probe is stopped so that
            // HttpListener can take the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Root = "http://localhost:" + port + "/";
            listener.Prefixes.Add(Root);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Add(string path, string html, Encoding encoding = null)
        {
            lock (pages) pages[path] = (encoding ?? Encoding.UTF8).GetBytes(html);
            return Root + path;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body;
                lock (pages)
                {
                    // Every request is counted, even one for an unknown path that gets 404, so a
                    // test can prove that a page was never fetched.
                    Hits[path] = (Hits.TryGetValue(path, out int n) ? n : 0) + 1;
                    pages.TryGetValue(path, out body);
                }
                context.Response.StatusCode = body == null ? 404 : 200;
                body = body ?? new byte[0];
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>Starts the stand-in server once, at the serverURL that App.config names.</summary>
    public static class StandInServer
    {
        /// <summary>
        /// Lazy runs Start only once per process, however many test classes call Ensure.
        /// </summary>
        private static readonly Lazy<HttpListener> listener = new Lazy<HttpListener>(
            () => global::SiteWatcher.Server.Program.Start(ConfigurationManager.AppSettings["serverURL"]));

        public static void Ensure() => listener.Value.ToString();

        /// <summary>
        /// The server appends to this file name relative to the working directory, which all tests
        /// share; an absent file reads as empty.
        /// </summary>
        public static string Log(string name) => File.Exists(name) ? File.ReadAllText(name) : "";
    }

    /// <summary>Records the Kernel's events; Next() waits for the end of the next check.</summary>
    public sealed class KernelEvents
    {
        public readonly List<string> All = new List<string>();
        private readonly BlockingCollection<string> results = new BlockingCollection<string>();

        public KernelEvents(Kernel kernel)
        {
            // Validating is recorded but is not a result, so Next skips it and returns the check's
            // outcome.
            kernel.onValidatingEvent += url => Add("validating " + url, false);
            kernel.onValidatedSafeEvent += url => Add("safe " + url, true);
            kernel.onShowSoftAlarmEvent += (protectedURL, url, distance) => Add("soft " + protectedURL + " " + url, true);
            kernel.onShowStrictAlarmEvent += (protectedURL, url) => Add("strict " + protectedURL + " " + url, true);
        }

        private void Add(string text, bool isResult)
        {
            lock (All) All.Add(text);
            if (isResult) results.Add(text);
        }

        /// <summary>
        /// Waits up to 30 seconds; "no result" then makes an equality assert fail with a readable
        /// value.
        /// </summary>
        public string Next() => results.TryTake(out string text, 30000) ? text : "no result";

        /// <summary>Like Next, but keeps the calling UI thread pumping, for handlers that Invoke onto it.</summary>
        public string NextPumping()
        {
            string text = null;
            // Blocking here would stall a handler that waits on Invoke, so results are polled
            // between message pumps.
            Dialog.PumpUntil(() => results.TryTake(out text));
            return text ?? "no result";
        }
    }

    /// <summary>Works a dialog by its controls' names, as a user would.</summary>
    public static class Dialog
    {
        /// <summary>
        /// Searches child controls recursively; Single throws unless exactly one control has the
        /// name.
        /// </summary>
        public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        public static void Click(Control form, string button) => Find<Button>(form, button).PerformClick();

        public static T Opened<T>() where T : Form => Application.OpenForms.OfType<T>().Single();

        /// <summary>Handles the UI thread's messages until done() holds, or 30 seconds have passed.</summary>
        public static void PumpUntil(Func<bool> done)
        {
            // done() is checked before each pump; on timeout the method returns silently and the
            // caller's assert reports the failure.
            for (DateTime end = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
        }

        /// <summary>Clicks the button, closing each MessageBox that the click shows.</summary>
        public static void ClickAnswering(Control form, string button) => Answering(() => Click(form, button), box => box.Close());

        /// <summary>Runs the action, answering Yes to each MessageBox that it shows.</summary>
        public static void AnsweringYes(Action action) =>
            Answering(action, box => box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Yes").PerformClick());

        private static void Answering(Action action, Action<Form> answer)
        {
            // A WinForms timer ticks on the UI thread whenever messages are pumped, even inside
            // the modal loop of a message box shown by the action, so the box can be answered
            // while action() is still blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Message boxes are found among the open forms by type name; ToList copies the
                // list, because answering a box closes it.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                    answer(box);
            };
            timer.Start();
            // Disposed in finally, so no answering timer outlives the action, even when the action
            // throws.
            try { action(); } finally { timer.Dispose(); }
        }
    }
}
