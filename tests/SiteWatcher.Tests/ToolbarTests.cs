/*
 * Drives a hosted SiteWatcher toolbar through its UI inside a shown Form and checks what the user
 * would see. A COM WebBrowserClass is attached with SetSite, pages are navigated, and the kernel's
 * reported events are read through KernelEvents. Assertions then fall on the drop-down button's
 * BackColor, its menu text, the stored enabled flag, the search log and the browser's final URL.
 * Each test builds a fresh toolbar, and Dispose closes every form it left open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using SHDocVw;
using Xunit;
using static SiteWatcher.Tests.Dialog;

namespace SiteWatcher.Tests
{
    public class ToolbarTests : TempAppData, IDisposable
    {
        /// <summary>
        /// The toolbar must sit in a shown window before SetSite is called, so the window is shown
        /// in the constructor.
        /// </summary>
        private readonly Form window = new Form();
        private readonly global::SiteWatcher.SiteWatcher toolbar;
        private readonly WebBrowserClass browser = new WebBrowserClass();
        private readonly KernelEvents events;
        private readonly ToolStripItemCollection items;

        public ToolbarTests()
        {
            // StandInServer.Ensure runs before the toolbar is constructed, so whatever the new
            // toolbar reaches at startup is already running.
            StandInServer.Ensure();
            toolbar = new global::SiteWatcher.SiteWatcher();
            window.Controls.Add(toolbar);
            window.Show();
            toolbar.SetSite(browser);
            // KernelEvents wraps the toolbar's own kernel, so it sees only this test's events.
            events = new KernelEvents(toolbar.swKernel);
            items = Find<ToolStrip>(toolbar, "toolStrip1").Items;
        }

        public void Dispose()
        {
            // OpenForms is copied with ToList first, because closing a form removes it from that
            // collection and would break the enumeration. This also clears alarm dialogs a test
            // left open.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
        }

        private Color ButtonColor => items["toolStripDropDownButton1"].BackColor;

        private void Navigate(string url)
        {
            object none = null;
            browser.Navigate(url, ref none, ref none, ref none, ref none);
        }

        [Fact]
        public void CopyOfAProtectedPageTurnsTheButtonRedAndAnUnrelatedOneGreen()
        {
            const string bank = "<p>Welcome to Big Bank online banking. Enter your account number and password.</p>";
            using (var real = new TestPages())
            using (var copy = new TestPages())
            {
                // The protected link is stored without its protocol, under the real server's
                // address, while the browser visits an identical page on a second server. Matching
                // content at a different address is what should raise the alarm.
                toolbar.swKernel.localDB.addCustomizedProtectedLink("bank", NativeCallUtilities.RemoveProtocol(real.Add("login", bank)), 40);
                Navigate(copy.Add("login", bank));
                Assert.StartsWith("soft ", events.NextPumping());
                Assert.Equal(Color.Red, ButtonColor);
                // The soft alarm form must name the copy's URL, not the protected one.
                Assert.Contains(copy.Root + "login", Find<TextBox>(Opened<SoftAlarmForm>(), "suspectedURLTextBox").Text);

                // An unrelated page afterwards must switch the button from red back to green, so
                // the colour is not stuck after one alarm.
                Navigate(copy.Add("recipes", "<p>Apple pie and bread.</p>"));
                Assert.StartsWith("safe ", events.NextPumping());
                Assert.Equal(Color.ForestGreen, ButtonColor);
            }
        }

        [Fact]
        public void DisableSystemIsStoredAndThenNothingIsChecked()
        {
            var menu = (ToolStripDropDownItem)items["toolStripDropDownButton1"];
            menu.DropDownItems["disableToolStripMenuItem"].PerformClick();
            // The disabled state is checked through a fresh LocalDB, which proves it was persisted
            // and not only held in memory.
            Assert.False(new LocalDB().isEnabled());
            Assert.Equal("Enable System", menu.DropDownItems["disableToolStripMenuItem"].Text);

            Navigate("http://localhost:1/anything");
            // Since the absence of events cannot be awaited, messages are pumped for a fixed
            // second before events.All is checked as empty.
            DateTime end = DateTime.Now.AddSeconds(1);
            PumpUntil(() => DateTime.Now > end);
            Assert.Empty(events.All);
            Assert.Equal(Color.Black, ButtonColor);

            // A second toolbar built from scratch must read the disabled state back, showing the
            // stored flag and a black button.
            var restarted = Find<ToolStrip>(new global::SiteWatcher.SiteWatcher(), "toolStrip1").Items["toolStripDropDownButton1"];
            Assert.Equal("Enable System", ((ToolStripDropDownItem)restarted).DropDownItems["disableToolStripMenuItem"].Text);
            Assert.Equal(Color.Black, restarted.BackColor);
        }

        [Fact]
        public void SearchLogsTheWordsAndNavigatesToTheSearch()
        {
            toolbar.swKernel.disableSystem(); // the search page, outside this machine, is not fetched
            // The words mix ASCII, non-ASCII characters and a fresh GUID, so the log match is
            // unique to this run and encoding errors show up.
            string words = "safe banking \u65e5\u672c " + Guid.NewGuid().ToString("N");
            ((ToolStripTextBox)items["searchTextBox"]).Text = words;
            items["searchButton"].PerformClick();
            Assert.Contains(words, StandInServer.Log("searches.log"));
            Assert.StartsWith("http://www.google.com/custom?q=" + HttpUtility.UrlEncode(words) + "&", browser.LocationURL);
            string query = browser.LocationURL.Substring(browser.LocationURL.IndexOf('?') + 1);
            // The query is decoded with the encoding named by its own "ie" parameter. It must give
            // back the exact words, so the charset chosen for encoding and the one declared agree.
            Assert.Equal(words, HttpUtility.ParseQueryString(query, Encoding.GetEncoding(HttpUtility.ParseQueryString(query)["ie"]))["q"]);
        }

        [Fact]
        public void GetLatestVersionWithoutABrowserStillOffersTheDownload()
        {
            // This toolbar never gets SetSite, so it has no browser.
            var alone = new global::SiteWatcher.SiteWatcher();
            alone.swKernel.localDB.systemVersion = "2.0.0";
            var menu = (ToolStripDropDownItem)Find<ToolStrip>(alone, "toolStrip1").Items["toolStripDropDownButton1"];
            Exception error = null;
            // AnsweringYes accepts the confirmation the click raises. Any exception except
            // NullReferenceException is allowed, because only the missing browser is under test.
            AnsweringYes(() => error = Record.Exception(() => menu.DropDownItems["getLastVerToolStripMenuItem"].PerformClick()));
            Assert.IsNotType<NullReferenceException>(error);
        }
    }
}
