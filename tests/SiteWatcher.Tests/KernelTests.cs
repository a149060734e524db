/*
 * Runs the Kernel's URL checks against pages served by TestPages and reads the outcomes from
 * KernelEvents. It also covers the Kernel's calls to the server for the auto list, the version, a
 * report and a licence. The protected site and its copy are served on different ports, so their
 * URLs differ.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SiteWatcher.Tests
{
    public class KernelTests : TempAppData
    {
        private const string Bank = "<html><body><h1>Big Bank</h1><p>Welcome to Big Bank online banking. "
            + "Enter your account number and password to sign in.</p></body></html>";

        public KernelTests() => StandInServer.Ensure();

        /// <summary>
        /// Puts a URL into the form that the tests pass to addCustomizedProtectedLink and
        /// addSelfWhiteLink.
        /// </summary>
        private static string Stripped(string url) => NativeCallUtilities.RemoveHTTPS(NativeCallUtilities.RemoveProtocol(url));

        [Fact]
        public void CopyOfAProtectedPageRaisesTheSoftThenTheStrictAlarm()
        {
            using (var real = new TestPages())
            using (var copy = new TestPages())
            {
                string login = Stripped(real.Add("login", Bank));
                // 8 of the protected page's 14 words: within the distance that a threshold of 40 allows.
                string fake = copy.Add("login", "<p>Big Bank: enter your account number and password</p>");
                var kernel = new Kernel();
                var events = new KernelEvents(kernel);
                kernel.localDB.addCustomizedProtectedLink("bank", login, 40);

                kernel.validateURL(fake);
                // The first visit to the copy is expected to raise the soft alarm and to record
                // the copy as detected phishing.
                Assert.Equal("soft " + login + " " + fake, events.Next());
                Assert.Equal(fake, kernel.localDB.getDetectedPhishingDataSet().Tables[0].Rows[0]["Phishing Link"]);
                // A second visit to the same copy is expected to escalate to the strict alarm.
                kernel.validateURL(fake);
                Assert.Equal("strict " + login + " " + fake, events.Next());
                // The validating event is expected before the alarm, with nothing in between.
                Assert.Equal(new[] { "validating " + fake, "soft " + login + " " + fake }, events.All.Take(2));
            }
        }

        [Fact]
        public void UnrelatedDoNotWarnAndProtectedPagesAreSafe()
        {
            using (var real = new TestPages())
            using (var other = new TestPages())
            {
                string login = real.Add("login", Bank);
                // Shares the word "bank" with the protected page but little else of its text, and
                // is expected to pass as safe.
                string river = other.Add("river", "<p>The river bank was full of flowers and birds.</p>");
                string trusted = other.Add("trusted", Bank);
                var kernel = new Kernel();
                var events = new KernelEvents(kernel);
                kernel.localDB.addCustomizedProtectedLink("bank", Stripped(login), 40);
                kernel.localDB.addSelfWhiteLink(Stripped(trusted));

                kernel.validateURL(river);
                Assert.Equal("safe " + river, events.Next());
                // Has the same text as the protected page but is in the do-not-warn list; it is
                // expected to be safe, and its hit count proves it was never fetched.
                kernel.validateURL(trusted);
                Assert.Equal("safe " + trusted, events.Next());
                Assert.Equal(0, other.Hits.ContainsKey("trusted") ? other.Hits["trusted"] : 0);
                kernel.validateURL(login);
                Assert.Equal("safe " + login, events.Next());
                // The test expects urlMon to be 1 after these three checks.
                Assert.Equal(1, kernel.localDB.urlMon);
            }
        }

        [Fact]
        public void NothingIsRaisedWhenDisabledOrAfterTheTrial()
        {
            var kernel = new Kernel();
            var events = new KernelEvents(kernel);
            kernel.disableSystem();
            kernel.validateURL("http://localhost:1/disabled");
            // The one-second sleeps give a check that runs in the background time to raise any
            // event before the final assert.
            Thread.Sleep(1000);
            kernel.enableSystem();
            kernel.localDB.LicenseCode = "TrialLicense";
            // A trial licence whose expiry lies in the past; checkExpired is expected to mark the
            // system expired before the next check.
            kernel.localDB.expiredDay = DateTime.Now.AddDays(-1).Ticks;
            kernel.localDB.checkExpired();
            kernel.validateURL("http://localhost:1/expired");
            Thread.Sleep(1000);
            Assert.Empty(events.All);
        }

        [Fact]
        public void AutoListComesFromTheServerAtTheFirstStart()
        {

            // In a new settings folder, the Kernel is expected to fetch the auto list from the
            // server and save it as AutoProtectedDataBase.xml.
            var kernel = new Kernel();
            Assert.Contains("paypal", kernel.localDB.GetSensitiveWordList().Cast<string>());
            var stored = new DataBase(Path.Combine(DataFolder, "AutoProtectedDataBase.xml"));
            Assert.True(stored.loadDataFromXMLFile());
            Assert.True(((ProtectedURLSet)stored.sen_word_url_list["paypal"]).Contains("paypal.com/signin"));
            Assert.False(new LocalDB().doesAutoDBNeedUpdate());
        }

        [Fact]
        public void ServerAnswersVersionReportAndLicence()
        {
            var kernel = new Kernel();
            Assert.True(kernel.isLatestVersion());
            // Changing systemVersion to "2.0.0" is expected to make the same server answer count
            // as out of date.
            kernel.localDB.systemVersion = "2.0.0";
            Assert.False(kernel.isLatestVersion());

            string phish = "http://phish.example/login?id=" + Guid.NewGuid();
            Assert.True(kernel.reportPhishing(phish));
            Assert.Contains(phish, StandInServer.Log("reports.log"));

            Assert.False(kernel.registerLicense("Ann", "CODE-1"));
            Assert.Null(kernel.localDB.LicenseOwner);
            Assert.False(new LocalDB().LoadLicense());
        }
    }
}
