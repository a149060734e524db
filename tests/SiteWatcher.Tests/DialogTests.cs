/*
 * Drives the toolbar's dialogs through their named controls against a Kernel. Each test then
 * checks both the controls and what a fresh LocalDB reads back from the temporary data folder.
 * Message boxes that a click raises are closed by the Dialog helpers. Dispose closes every form
 * still open, so the next test's Opened<T> finds only its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static SiteWatcher.Tests.Dialog;

namespace SiteWatcher.Tests
{
    public class DialogTests : TempAppData, IDisposable
    {
        private readonly Kernel kernel;

        public DialogTests()
        {
            // The server must be listening before the Kernel is built, since
            // AutoProtectedPageShowsTheServersList expects the server's list in the Kernel's data.
            StandInServer.Ensure();
            kernel = new Kernel();
        }

        public void Dispose()
        {
            // Copies the open forms first, because closing a form removes it from
            // Application.OpenForms while it is being enumerated.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
        }

        private static T Shown<T>(T form) where T : Form
        {
            form.Show();
            return form;
        }

        private static string[] Items(ListBox box) => box.Items.Cast<string>().ToArray();

        [Fact]
        public void CustomProtectedPageAddsASenwordAndALinkThenRenames()
        {
            var page = Shown(new CustomProtectedPage(kernel));
            // The padded, capitalised word is later found as "bank", so it is expected to be
            // trimmed and lowercased.
            Find<TextBox>(page, "newSenWordTextBox").Text = "  Bank ";
            Click(page, "addSenWordButton");
            Click(page, "addLinkButton");
            var add = Opened<AddProtectedLinkForm>();
            Find<TextBox>(add, "newPURLTextBox").Text = "http://www.mybank.example/login/";
            Click(add, "addPURLButton");

            var link = Find<ListView>(page, "linkListView").Items.Cast<ListViewItem>().Single();
            Assert.Equal("mybank.example/login", link.Text);
            // The link shows 40%, while a fresh LocalDB reads a distance of 60 for it, as
            // LocalDBTests also expects for a link added with 40.
            Assert.Equal("40%", link.SubItems[1].Text);
            Click(page, "addLinkButton");
            var again = Opened<AddProtectedLinkForm>();
            Find<TextBox>(again, "newPURLTextBox").Text = "http://www.mybank.example/login/";
            // Adding the same link again shows a message box; the form stays open and the list
            // keeps one row.
            ClickAnswering(again, "addPURLButton");
            Assert.False(again.IsDisposed);
            Assert.Single(Find<ListView>(page, "linkListView").Items);
            var stored = new LocalDB();
            stored.initializeLocalDataBase(null, false);
            Assert.True(stored.isLinkProtectedAlready("bank", "mybank.example/login"));
            Assert.Equal(60, stored.GetDistanceFromProtectedURL("mybank.example/login"));

            Click(page, "editSenWordButton");
            var edit = Opened<EditSenWordForm>();
            Find<TextBox>(edit, "newSenWordTextBox").Text = "Money";
            Click(edit, "updateButton");
            // "Money" is expected to be lowercased, both in the list and in the saved XML.
            Assert.Equal(new[] { "money" }, Items(Find<ListBox>(page, "senWordListBox")));
            Assert.Contains("<senWord>money</senWord>", File.ReadAllText(Path.Combine(DataFolder, "CustomProtectedDataBase.xml")));
        }

        [Fact]
        public void AutoProtectedPageShowsTheServersList()
        {
            var page = Shown(new AutoProtectedPage(kernel));
            var senWords = Find<ListBox>(page, "senWordListBox");
            // These words and links come from the server's AutoProtectedDataBase data file, which
            // the Kernel fetched when it started.
            Assert.Equal(new[] { "amazon", "ebay", "paypal" }, Items(senWords));
            senWords.SelectedItem = "paypal";
            Assert.Equal(new[] { "paypal.com", "paypal.com/signin" },
                Find<ListView>(page, "linkListView").Items.Cast<ListViewItem>().Select(item => item.Text));
        }

        [Fact]
        public void DoNotWarnListAddsAndRemovesALinkAndADomain()
        {
            var form = Shown(new SelfDefWhiteListForm(kernel));
            Find<TextBox>(form, "newLinkTextBox").Text = "https://www.trusted.example/home/";
            Click(form, "addLinkButton");
            Find<TextBox>(form, "newDomainTextBox").Text = "trusted.example";
            Click(form, "addDomainButton");
            var links = Find<ListBox>(form, "linkListBox");
            var domains = Find<ListBox>(form, "domainListBox");
            Assert.Equal(new[] { "trusted.example/home" }, Items(links));
            Assert.Equal(new[] { "trusted.example" }, Items(domains));
            Assert.True(new LocalDB().isInSelfDefWhiteList("http://trusted.example/home"));

            links.SelectedIndex = 0;
            Click(form, "removeLinkButton");
            domains.SelectedIndex = 0;
            Click(form, "removeDomainButton");
            Assert.Empty(Items(links));
            Assert.Empty(Items(domains));
            // A fresh LocalDB finds no rows, so the removals were saved and not only taken off the
            // lists.
            Assert.Equal(0, new LocalDB().getSelfWhiteListDataSet().Tables[0].Rows.Count);
        }

        [Fact]
        public void ClearEmptiesTheDetectedList()
        {
            // Added before the form is built, so the form's list shows it; SubItems[1] is the
            // phishing-link column.
            kernel.localDB.addDetectedPhishLink("bank.example", "http://copy.example/");
            var form = Shown(new DetectedPhishingForm(kernel));
            var list = Find<ListView>(form, "phishingListView");
            Assert.Equal("http://copy.example/", list.Items[0].SubItems[1].Text);
            Click(form, "clearButton");
            Assert.Empty(list.Items);
            Assert.Empty(kernel.localDB.getDetectedPhishingDataSet().Tables[0].Rows);
        }

        [Fact]
        public void SoftAlarmTrustsTheSite()
        {
            bool trusted = false;
            var form = Shown(new SoftAlarmForm(kernel, "http://www.copy.example/login/"));
            form.onAddTrustedEvent += () => trusted = true;
            Click(form, "trustButton");
            Assert.True(trusted);
            Assert.True(form.IsDisposed);
            Assert.True(new LocalDB().isInSelfDefWhiteList("copy.example/login"));
        }

        [Fact]
        public void ReportReachesTheServer()
        {
            // A new Guid keeps the link unique, because reports.log is appended to across tests
            // and runs, and an old entry must not satisfy the check.
            string link = "http://report.example/" + Guid.NewGuid();
            var form = Shown(new ReportPhishingForm(kernel));
            Find<TextBox>(form, "phishingLinkTextBox").Text = link;
            ClickAnswering(form, "reportButton");
            Assert.Contains(link, StandInServer.Log("reports.log"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void RegistrationIsRefusedAndNothingIsStored()
        {
            var form = Shown(new LicenseForm(kernel));
            Find<TextBox>(form, "ownerTextBox").Text = "Ann";
            Find<TextBox>(form, "codeTextBox").Text = "CODE-1";
            // The server refuses the code; after its message box closes, neither the Kernel's
            // LocalDB nor a fresh one may hold a licence.
            ClickAnswering(form, "registerButton");
            Assert.Null(kernel.localDB.LicenseOwner);
            Assert.False(new LocalDB().LoadLicense());
            Assert.Equal("No license is registered.", Find<Label>(form, "licenseLabel").Text);
        }
    }
}
